/*
 * Builds one sales order in the GCO ERP through its API objects. Callers fill header fields
 * through setters that cut, cap or check values against the ERP. podeGuardar then fills defaults,
 * resolves the client and checks for duplicates, and GuardarCab writes the header and, for a
 * special address, its address record. Each line is loaded into the same Ln fields, checked by
 * podeGuardarLn and written by GuardarLnh onto the record held in EncApi; Terminar then saves that
 * record again. GuardarCab and GuardarLnh return 2 until podeGuardar has set mValidado, and the
 * checking and saving methods catch exceptions, return 0 and leave the reason in UltimoErro.
 */
using System;
using GcoAPIInterfaces;

namespace ZaldaLin
{
    /// <summary>
    /// One instance holds one order header plus a single set of line fields reused for every line.
    /// The setters of CabSerieNumeracao and CabCodigoMoradaCliente read mTipoLancamento and
    /// mCodigoCliente, so the document type and the client code must be set before them.
    /// </summary>
    public class Encomenda
    {
        /// <summary>
        /// Holds the message of the last failure from the checking and saving methods. The
        /// constructor clears it, but no successful call resets it, so a message from an earlier
        /// failure stays after later successful calls.
        /// </summary>
        public string UltimoErro { get; set; }
        #region Propriedade Cabecalho Encomenda

        /// <summary>
        /// Código do tipo documento
        /// </summary>
        public string CabTipoLancamento 
        {
            get
            {
                return mTipoLancamento;
            }
            // A value is kept only if it has at most 5 characters and existeTipoDocumento("ENC",
            // value) returns true. Null, empty, longer or unknown values are ignored and the
            // previous value stays. podeGuardar falls back to Principal.DefTipoLancamento when it
            // is still empty.
            set
            {
                if (!string.IsNullOrEmpty(value)) 
                {
                    if (value.Length < 6) if (ZaldaLin.Principal.existeTipoDocumento("ENC", value)) mTipoLancamento = value;
                }
            }
        }
        /// <summary>
        /// Starts as "" in iniPropriedades; the CabSerieNumeracao setter checks the series against
        /// it.
        /// </summary>
        private string mTipoLancamento;

        /// <summary>
        /// Série do tipo de documento
        /// </summary>
        public string CabSerieNumeracao
        {
            get
            {
                return mSerieNumeracao; 
            }
            // Accepted only when a document type is already held, the value has at most 10
            // characters and existeSerieDocumento accepts it for that type. A series set before
            // CabTipoLancamento is silently dropped, and changing the type afterwards does not
            // recheck the series.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (!string.IsNullOrEmpty (mTipoLancamento) )
                    {
                        if (value.Length < 11) if (ZaldaLin.Principal.existeSerieDocumento(mTipoLancamento, value, "0")) mSerieNumeracao = value;
                    }
                }
            }
        }
        private string mSerieNumeracao;

        /// <summary>
        /// Número do documento no tipo/serie
        /// </summary>
        public string CabNumeroDocumento
        {
            // Returns "0" when no number was set, since the field starts at 0.
            get
            {
                return mNumeroDocumento.ToString(); 
            }
            // Values of 11 characters or more are ignored; shorter ones go through
            // Principal.ConvertToInt. Above 0, the number is checked for duplicates by podeGuardar
            // and must match the number the ERP gives in GuardarCab. At 0, the client reference
            // must identify the order instead.
            set
            {
                if(value.Length<11) mNumeroDocumento = Principal.ConvertToInt(value); 
            }
        }
        private int mNumeroDocumento;

        /// <summary>
        /// Código de cliente
        /// </summary>
        public string CabCodigoCliente
        {
            get
            {
                return mCodigoCliente; 
            }
            // Codes of 11 characters or more are ignored without error. The code is not checked
            // here: podeGuardar resolves it against the ERP and may replace it with a code found
            // by NIF or mail, or with the final-consumer code.
            set
            {
                if(value.Length<11) mCodigoCliente= value; 
            }
        }
        private string mCodigoCliente;
        /// <summary>
        /// Nome do Cliente - válido caso não exista
        /// </summary>
        public string CabClienteNome
        {
            get { return mClienteNome; }
            // Names longer than 60 characters are cut to their first 60, so a 75-character name
            // keeps characters 0 to 59. In this class the name is used by podeGuardar, which
            // requires it for a special address, and by GuardarMor.
            set
            {
                if (value.Length < 61)
                    mClienteNome = value;
                else
                    mClienteNome = value.Substring(0, 60);
            }
        }
        private string mClienteNome;

        /// <summary>
        /// Street address of the special address. It is cut to 100 characters and is required by
        /// podeGuardar when the order uses a special address.
        /// </summary>
        public string CabClienteMorada
        {
            get { return mClienteMorada; }
            set
            {
                if (value.Length < 101)
                    mClienteMorada = value;
                else
                    mClienteMorada = value.Substring(0, 100);
            }
        }
        private string mClienteMorada;

        /// <summary>
        /// Locality of the special address, cut to 40 characters. When empty, podeGuardar fills it
        /// from CabCodigoPostalLoc or with "Desconhecido".
        /// </summary>
        public string CabClienteLocalidade
        {
            get { return mClienteLocalidade; }
            set
            {
                if (value.Length < 41)
                    mClienteLocalidade = value;
                else
                    mClienteLocalidade = value.Substring(0, 40);
            }
        }
        private string mClienteLocalidade;

        /// <summary>
        /// Number part of the client postal code. podeGuardar joins it with CabCodigoPostalLoc and
        /// a space only when the order uses a special address and both parts are non-empty.
        /// </summary>
        public string CabCodigoPostalNum
        { get; set; }
        /// <summary>
        /// Locality part of the client postal code; it also fills an empty locality when the two
        /// parts are joined.
        /// </summary>
        public string CabCodigoPostalLoc
        { get; set; }
        /// <summary>
        /// The whole postal code, cut to 40 characters here. A code that podeGuardar assembles from
        /// the two parts is written straight to the field, so this cut does not apply to it.
        /// </summary>
        public string CabClienteCodigoPostal
        {
            get { return mClienteCodigoPostal; }
            set
            {
                if (value.Length < 41)
                    mClienteCodigoPostal = value;
                else
                    mClienteCodigoPostal = value.Substring(0, 40);
            }
        }
        private string mClienteCodigoPostal;
        
        public string CabClienteNif
        {
            get { return mClienteNif; }
            // NIFs of 16 characters or more are ignored rather than cut, and the previous value
            // stays. podeGuardar uses the NIF to look up the client. When ClienteNifOk rejects it
            // for the resolved client, podeGuardar switches the order to a special address.
            set
            {
                if (value.Length < 16)
                    mClienteNif = value;
            }
        }
        private string mClienteNif;

        public string CabClienteMail
        {
            get
            {
                return mClienteMail;
            }
            // Cut to 60 characters. podeGuardar uses it only as the last lookup, after neither the
            // client code nor the NIF found a client.
            set
            {
                if (value.Length < 61)
                    mClienteMail = value;
                else
                    mClienteMail = value.Substring(0, 60);
            }
        }
        private string mClienteMail;

        /// <summary>
        /// Cambio do documento
        /// </summary>
        public double CabCambioDocumento
        {
            get
            {
                return mCambioDocumento;
            }
            // No range check here. GuardarCab writes the rate only when it is above 0, so 0 or a
            // negative value leaves CambioDocumento as the new record has it.
            set
            {
                mCambioDocumento = value;
            }
        }
        private double mCambioDocumento;

        /// <summary>
        /// Campo de utilização livre
        /// </summary>
        public string CabCampoVariavel1
        {
            get
            {
                return mCampoVariavel1;
            }
            // Free fields are cut to 50 characters. GuardarCab copies all three unconditionally,
            // so an empty field writes "".
            set
            {
                if (value.Length < 51)
                    mCampoVariavel1 = value;
                else
                    mCampoVariavel1 = value.Substring(0, 50);
            }
        }
        private string mCampoVariavel1;

        /// <summary>
        /// Campo de utilização livre
        /// </summary>
        public string CabCampoVariavel2
        {
            get
            {
                return mCampoVariavel2;
            }
            // Same 50-character cut as CabCampoVariavel1.
            set
            {
                if (value.Length < 51)
                    mCampoVariavel2 = value;
                else
                    mCampoVariavel2 = value.Substring(0, 50);
            }
        }
        private string mCampoVariavel2;

        /// <summary>
        /// Campo de utilização livre
        /// </summary>
        public string CabCampoVariavel3
        {
            get
            {
                return mCampoVariavel3;
            }
            // Same 50-character cut as CabCampoVariavel1.
            set
            {
                if (value.Length < 51)
                    mCampoVariavel3= value;
                else
                    mCampoVariavel3 = value.Substring(0, 50);
            }
        }
        private string mCampoVariavel3;

        /// <summary>
        /// Código Area Comercial (guarda codigo valido caso não exista no cliente)
        /// </summary>
        public string CabCodigoAreaComercial
        {
            get
            {
                return mCodigoAreaComercial;
            }
            // Kept only when non-empty, at most 8 characters long and known to
            // existCliAreaComercial; otherwise ignored. On a special address, podeGuardar replaces
            // an empty value with Principal.DefCodigoAreaComercial. When Principal.DefFichaCli is
            // set, podeGuardar replaces it with the client record's value.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length < 9 ) if (ZaldaLin.Principal.existeCliAreaComercial(value)) mCodigoAreaComercial = value;
                }
            }
        }
        private string mCodigoAreaComercial;

        /// <summary>
        /// Código da condição de pagamento
        /// </summary>
        public string CabCodigoCondicaoPagamento
        {
            get
            {
                return mCodigoCondicaoPagamento;
            }
            // Same rule with at most 6 characters and existeCliCondPag, and the same default and
            // client-record override in podeGuardar.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length < 7 ) if (ZaldaLin.Principal.existeCliCondPag(value)) mCodigoCondicaoPagamento = value;
                }
            }
        }
        private string mCodigoCondicaoPagamento;

        public string CabCodigoMeioExpedicao
        {
            get
            {
                return mCodigoMeioExpedicao;
            }
            // At most 20 characters and checked with existeCliMeioExp. On a special address, an
            // empty value is replaced by Principal.DefCodigoMeioExpedicaoOpt.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length < 21) if (ZaldaLin.Principal.existeCliMeioExp(value)) mCodigoMeioExpedicao = value;
                }
            }
        }
        private string mCodigoMeioExpedicao;

        public string CabCodigoMoradaCliente
        {
            get
            {
                return mCodigoMoradaCliente;
            }
            // Needs mCodigoCliente to be set first, because existeCliMorada checks the address
            // code for that client; set before the client code, the value is dropped. podeGuardar
            // may later change the client code without rechecking this value.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (!string.IsNullOrEmpty(mCodigoCliente))
                    {
                        if (value.Length < 8) if (ZaldaLin.Principal.existeCliMorada(mCodigoCliente, value)) mCodigoMoradaCliente = value;
                    }
                }
            }
        }
        private string mCodigoMoradaCliente;

        public string CabCodigoProcesso
        {
            get
            {
                return mCodigoProcesso;
            }
            // At most 10 characters and checked with existeProcesso. podeGuardarLn copies it to
            // any article line that has no process of its own.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length < 11) if (ZaldaLin.Principal.existeProcesso(value)) mCodigoProcesso = value;
                }
            }
        }
        private string mCodigoProcesso;

        public string CabCodigoVendedor
        {
            get
            {
                return mCodigoVendedor;
            }
            // At most 15 characters and checked with existeVendedor. When the vendor is still
            // empty, podeGuardar sets Principal.DefCodigoVendedor. With Principal.DefFichaCli set,
            // the client record can override it.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length < 16) if (ZaldaLin.Principal.existeVendedor(value)) mCodigoVendedor = value;
                }
            }
        }
        private string mCodigoVendedor;

        public string CabDataCarga
        {
            // Formats with the "d" short-date pattern of the current culture, so a date that was
            // never set shows DateTime.MinValue in that format.
            get
            {
                return mDataCarga.ToString("d");
            }
            // Null or empty strings leave the date unchanged; others go through
            // Principal.ConvertToDateTime. GuardarCab writes the date only when it differs from
            // DateTime.MinValue.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    mDataCarga = Principal.ConvertToDateTime(value);
                }
            }
        }
        private DateTime mDataCarga;

        public string CabDataDesCarga
        {
            get
            {
                return mDataDesCarga.ToString("d");
            }
            // Same handling as the load date.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    mDataDesCarga = Principal.ConvertToDateTime(value);
                }
            }
        }
        private DateTime mDataDesCarga;

        public string CabDataDocumento
        {
            get
            {
                return mDataDocumento.ToString("d");
            }
            // Left at DateTime.MinValue, this date is not given to DataDocumento by GuardarCab, so
            // the new record keeps its own value.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    mDataDocumento = Principal.ConvertToDateTime(value);
                }
            }
        }
        private DateTime mDataDocumento;

        public char CabEspacoFiscal
        {
            get { return mEspacoFiscal; }
            // Only 'C', 'A' and 'M' are accepted; any other char, lower-case letters included, is
            // ignored. The field starts as 'C' in iniPropriedades.
            set
            {
                if (value == 'C' || value == 'A' || value == 'M')
                {
                    mEspacoFiscal = value;
                }
            }
        }
        private char mEspacoFiscal;

        /// <summary>
        /// Código do pais do local de descarga
        /// </summary>
        public short CabLocalDescargaCodigoPais
            {
            get
            {
                return mLocalDescargaCodigoPais;
            }
            // Zero and negative codes are ignored. A positive code is kept only if existeCliZona
            // accepts its decimal text; for example, 12 is checked as "12". When no country is
            // set, GuardarCab fills Principal.DefPaisDocumento.
            set
            {
                if (value > 0) 
                {
                    if (ZaldaLin.Principal.existeCliZona(value.ToString())) mLocalDescargaCodigoPais = value;
                }
            }
        }
        private short mLocalDescargaCodigoPais;

        /// <summary>
        /// Morada do Local de Descarga
        /// </summary>
        public string CabLocalDescargaMorada
        {
            get { return mLocalDescargaMorada; }
            // Cut to 60 characters; GuardarCab writes it only when non-empty.
            set
            {
                if (value.Length < 61)
                    mLocalDescargaMorada = value;
                else
                    mLocalDescargaMorada = value.Substring(0, 60);
            }
        }
        private string mLocalDescargaMorada;

        /// <summary>
        /// Cidade do Local de Descarga
        /// </summary>
        public string CabLocalDescargaLocalidade
        {
            get { return mLocalDescargaLocalidade; }
            // Cut to 40 characters. When it is empty and both postal code parts are given,
            // podeGuardar fills it from CabLocalDescargaCodigoPostalLoc.
            set
            {
                if (value.Length < 41)
                    mLocalDescargaLocalidade = value;
                else
                    mLocalDescargaLocalidade = value.Substring(0, 40);
            }
        }
        private string mLocalDescargaLocalidade;

        /// <summary>
        /// Number part of the unloading postal code. When both parts are non-empty, podeGuardar
        /// joins them as number, space, locality, which overrides CabLocalDescargaCodigoPostal.
        /// </summary>
        public string CabLocalDescargaCodigoPostalNum
        { get; set; }
        public string CabLocalDescargaCodigoPostalLoc
        { get; set; }

        /// <summary>
        /// Código Postal do Local de Descarga
        /// </summary>
        public string CabLocalDescargaCodigoPostal
        {
            get { return mLocalDescargaCodigoPostal; }
            // Cut to 40 characters, and replaced by the joined parts when both are set.
            set
            {
                if (value.Length < 41)
                    mLocalDescargaCodigoPostal = value;
                else
                    mLocalDescargaCodigoPostal = value.Substring(0, 40);
            }
        }
        private string mLocalDescargaCodigoPostal;

        public short CabLocalIniTranspCodigoPais
        {
            get
            {
                return mLocalIniTranspCodigoPais;
            }
            // Same rule as the unloading country: the code must be positive and accepted by
            // existeCliZona, with Principal.DefPaisDocumento as the fallback in GuardarCab.
            set
            {
                if (value > 0)
                {
                    if (ZaldaLin.Principal.existeCliZona(value.ToString())) mLocalIniTranspCodigoPais = value;
                }
            }
        }
        private short mLocalIniTranspCodigoPais;

        public string CabLocalIniTranspMorada
        {
            get { return mLocalIniTranspMorada; }
            // Cut to 60 characters; GuardarCab writes it only when non-empty.
            set
            {
                if (value.Length < 61)
                    mLocalIniTranspMorada = value;
                else
                    mLocalIniTranspMorada = value.Substring(0, 60);
            }
        }
        private string mLocalIniTranspMorada;

        public string CabLocalIniTranspLocalidade
        {
            get { return mLocalIniTranspLocalidade; }
            // Cut to 40 characters; filled from CabLocalIniTranspCodigoPostalLoc by podeGuardar
            // when empty and both parts are given.
            set
            {
                if (value.Length < 41)
                    mLocalIniTranspLocalidade = value;
                else
                    mLocalIniTranspLocalidade = value.Substring(0, 40);
            }
        }
        private string mLocalIniTranspLocalidade;
        /// <summary>
        /// Number and locality parts of the transport-start postal code, joined by podeGuardar in
        /// the same way as the unloading ones.
        /// </summary>
        public string CabLocalIniTranspCodigoPostalNum
        { get; set; }
        public string CabLocalIniTranspCodigoPostalLoc
        { get; set; }
        public string CabLocalIniTranspCodigoPostal
        {
            get { return mLocalIniTranspCodigoPostal; }
            // Cut to 40 characters, and overridden by the joined parts when both are set.
            set
            {
                if (value.Length < 41)
                    mLocalIniTranspCodigoPostal = value;
                else
                    mLocalIniTranspCodigoPostal = value.Substring(0, 40);
            }
        }
        private string mLocalIniTranspCodigoPostal;

        public string CabObservacoes
        {
            get
            {
                return mObservacoes;
            }
            // Cut to 100 characters; GuardarCab always copies it.
            set
            {
                if (value.Length < 101) mObservacoes = value; else
                    mObservacoes = value.Substring(0, 100);
            }
        }
        private string mObservacoes;

        public double CabDescontoDecimal
        {
            get
            {
                return mPercentagem;
            }
            // Stores the discount as a fraction with no check, so 0.05 means five percent. It
            // shares mPercentagem with CabDescontoPerc, so whichever is set last wins.
            set
            {
                mPercentagem = value;
            }

        }
        public double CabDescontoPerc
        {
            get
            {
                return mPercentagem * 100;
            }
            // Takes a percentage and stores it divided by 100, so 12.5 becomes 0.125; zero or
            // negative values store 0. The getter multiplies back, so 0.125 reads as 12.5 within
            // double rounding.
            set
            {
                mPercentagem = 0;
                if (value > 0) mPercentagem = value / 100;
            }

        }
        /// <summary>
        /// The single header discount, held as a fraction and written to EncApi.Percentagem by
        /// GuardarCab.
        /// </summary>
        private double mPercentagem;

        public string CabReferenciaCliente
        {
            get
            {
                return mReferenciaCliente;
            }
            // Cut to 20 characters. When CabNumeroDocumento is 0, podeGuardar uses this reference
            // to find an existing order, and refuses the order when neither the number nor the
            // reference is given.
            set
            {
                if (value.Length < 21) mReferenciaCliente = value; else
                    mReferenciaCliente = value.Substring(0, 20);
            }
        }
        private string mReferenciaCliente;

        public string CabSenhaMeioExpedicao
        {
            get
            {
                return mSenhaMeioExpedicao;
            }
            // Cut to 20 characters; GuardarCab writes it only when non-empty.
            set
            {
                if (value.Length < 21) mSenhaMeioExpedicao = value; else
                    mSenhaMeioExpedicao = value.Substring(0, 20);
            }
        }
        private string mSenhaMeioExpedicao;

        /// <summary>
        ///  tem morada especial 0-não, 1-sim
        /// </summary>
        public byte CabTemMoradaEspecial
        {
            get 
            {
                return mTemMoradaEspecial;
            }
            // Any byte is stored, but podeGuardar and GuardarCab treat only 1 as yes. podeGuardar
            // itself sets 1 for the final-consumer client or when ClienteNifOk rejects the NIF.
            set
            {
                mTemMoradaEspecial = value;
            }
        }
        private byte mTemMoradaEspecial;

        /// <summary>
        /// Valores com IVA incluido 0-não, 1-sim, 2-nao definido/indeferente
        /// caso não esteja definido e na instalação da GCO2 esteja a defeito, usa o defeito
        /// </summary>
        public byte CabValoresComIvaIncluido
        {
            get
            {
                return mValoresComIvaIncluido;
            }
            // Any byte is stored. podeGuardar replaces values above 1 with 1 or 0 from
            // Principal.DefValComIvaIncluido, and GuardarCab writes true only for 1.
            set
            {
                mValoresComIvaIncluido = value;
            }
        }
        private byte mValoresComIvaIncluido;
        #endregion

        #region Propriedades Linha da Encomenda
        /// <summary>
        /// Codigo do armazem caso vazio usa o defeito configurado
        /// </summary>
        public string LnCodigoArmazem
        {
            // Returns the code as text, "0" while unset; in that case podeGuardarLn uses
            // Principal.DefCodigoArmazem.
            get
            {
                return mLnCodigoArmazem.ToString();
            }
            // Codes of 7 characters or more, or codes unknown to existeArmazem, are ignored.
            // Accepted codes are stored as an int through Principal.ConvertToInt.
            set
            {
                if (value.Length < 7) 
                {
                    if (ZaldaLin.Principal.existeArmazem(value)) mLnCodigoArmazem = ZaldaLin.Principal.ConvertToInt(value);
                }
            }
        }
        private int mLnCodigoArmazem;

        public string LnCodigoArtigo
        {
            get
            {
                return mLnCodigoArtigo;
            }
            // Codes of 14 characters or more are ignored, not cut. An empty code makes the line a
            // text-only line in podeGuardarLn and GuardarLnh.
            set
            {
                if (value.Length < 14) mLnCodigoArtigo = value;
            }
        }
        private string mLnCodigoArtigo;

        public string LnCodigoLote
        {
            get
            {
                return mLnCodigoLote;
            }
            // A long lot code keeps its last 15 characters, not its first: a 20-character code
            // keeps characters 5 to 19. podeGuardarLn clears the lot for articles without lot
            // control and rebuilds it for tipolote 3.
            set
            {
                if (value.Length < 16) mLnCodigoLote = value;
                else
                {
                    mLnCodigoLote = value.Substring(value.Length-15, 15);
                }
            }
        }
        private string mLnCodigoLote;

        public string LnCodigoProcesso
        {
            get
            {
                return mLnCodigoProcesso;
            }
            // Same check as CabCodigoProcesso; when empty on an article line, podeGuardarLn fills
            // it from the header process.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length < 11) if (ZaldaLin.Principal.existeProcesso(value)) mLnCodigoProcesso = value;
                }
            }
        }
        private string mLnCodigoProcesso;
        public string LnDataLimiteEntrega
        {
            get
            {
                return mLnDataLimiteEntrega.ToString("d");
            }
            // Parsed like the header dates; GuardarLnh writes it only when it is not
            // DateTime.MinValue.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    mLnDataLimiteEntrega = Principal.ConvertToDateTime(value);
                }
            }
        }
        private DateTime mLnDataLimiteEntrega;

        public string LnDataPrevistaEntrega
        {
            get
            {
                return mLnDataPrevistaEntrega.ToString("d");
            }
            // Same handling as LnDataLimiteEntrega.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    mLnDataPrevistaEntrega = Principal.ConvertToDateTime(value);
                }
            }
        }
        private DateTime mLnDataPrevistaEntrega;

        public string LnDescricao
        {
            get { return mLnDescricao; }
            // The setter keeps up to 80 characters, but podeGuardarLn cuts article lines to 40.
            // Lines without an article keep all 80, since the description is their only content.
            set
            {
                if (value.Length < 81)
                    mLnDescricao = value;
                else
                    mLnDescricao = value.Substring(0, 80);
            }
        }
        private string mLnDescricao;

        public double LnMedida1
        {
            get
            {
                return mLnMedida1;
            }
            // Any value is stored; GuardarLnh writes each of the three measures only when it is
            // above 0.
            set
            {
                mLnMedida1 = value;
            }
        }
        private double mLnMedida1;
        public double LnMedida2
        {
            get
            {
                return mLnMedida2;
            }
            set
            {
                mLnMedida2 = value;
            }
        }
        private double mLnMedida2;
        public double LnMedida3
        {
            get
            {
                return mLnMedida3;
            }
            set
            {
                mLnMedida3 = value;
            }
        }
        private double mLnMedida3;
        public string LnMotivoIsencaoIva
        {
            get
            {
                return mLnMotivoIsencaoIva;
            }
            // Codes of 4 characters or more are ignored. GuardarLnh uses the code only when the
            // line's TaxaIva is 0, and falls back to Principal.DefMotivoIsencaoIva when it is
            // empty.
            set
            {
                if (value.Length < 4) mLnMotivoIsencaoIva = value;
            }
        }
        private string mLnMotivoIsencaoIva;

        public string LnObservacoes
        {
            get { return mLnObservacoes; }
            set
            {
                // Cut to 40 characters; GuardarLnh always copies it for article lines.
                if (value.Length < 41)
                    mLnObservacoes = value;
                else
                    mLnObservacoes = value.Substring(0, 40);
            }
        }
        private string mLnObservacoes;

        public char LnOrigemDaLinha
        {
            get
            {
                return mLnOrigemDaLinha;
            }
            // Only 'O' is accepted; the field starts as a space.
            set
            {
                if (value == 'O') mLnOrigemDaLinha = 'O';
            }
        }
        private char mLnOrigemDaLinha;
        public double LnPercDescontoDecimal1
        {
            get { return mLnPercentagemDesconto1; }
            // Stores a fraction without check. It shares its field with LnPercDesconto1, and the
            // same holds for discounts 2 and 3.
            set
            {
                mLnPercentagemDesconto1 = value;
            }
        }
        private double mLnPercentagemDesconto1;

        public double LnPercDescontoDecimal2
        {
            get { return mLnPercentagemDesconto2; }
            set
            {
                mLnPercentagemDesconto2 = value;
            }
        }
        private double mLnPercentagemDesconto2;

        public double LnPercDescontoDecimal3
        {
            get { return mLnPercentagemDesconto3; }
            set
            {
                mLnPercentagemDesconto3 = value;
            }
        }
        private double mLnPercentagemDesconto3;

        public double LnPercDesconto1
        {
            get { return mLnPercentagemDesconto1 * 100; }
            set
            {
                // Divides by 100 with no range check, so 15 stores 0.15 and -10 stores -0.1.
                // GuardarLnh writes all three fractions.
                mLnPercentagemDesconto1 = value / 100;
            }
        }
        public double LnPercDesconto2
        {
            get { return mLnPercentagemDesconto2 * 100; }
            set
            {
                mLnPercentagemDesconto2 = value / 100;
            }
        }
        public double LnPercDesconto3
        {
            get { return mLnPercentagemDesconto3*100; }
            set
            {
                mLnPercentagemDesconto3 = value /100;
            }
        }
        public decimal LnPrecoUnitario
        {
            get { return mLnPrecoUnitario; }
            // Zero or negative prices are ignored, so the field keeps its earlier value, including
            // one set for a previous line. GuardarLnh writes the price only when it is above 0.
            set { if (value > 0) mLnPrecoUnitario = value; }
        }
        private decimal mLnPrecoUnitario;

        public double LnQuantidade
        {
            get
            {
                return mLnQuantidade;
            }
            // Only positive quantities are accepted; the quantity starts at 1 in
            // iniPropriedadesLn.
            set
            {
                if (value >0) mLnQuantidade = value;
            }
        }
        private double mLnQuantidade;
        public double LnQuantidadeAnulada
        {
            get
            {
                return mLnQuantidadeAnulada;
            }
            set
            {
                // Only positive values are accepted; GuardarLnh writes this quantity and the
                // following ones only when above 0.
                if (value > 0) mLnQuantidadeAnulada = value;
            }
        }
        private double mLnQuantidadeAnulada;
        public double LnQuantidadeBonus
        {
            get
            {
                return mLnQuantidadeBonus;
            }
            set
            {
                if (value >0) mLnQuantidadeBonus = value;
            }
        }
        private double mLnQuantidadeBonus;
        public double LnQuantidadeBonusAnulada
        {
            get
            {
                return mLnQuantidadeBonusAnulada;
            }
            set
            {
                if (value > 0) mLnQuantidadeBonusAnulada = value;
            }
        }
        private double mLnQuantidadeBonusAnulada;
        public double LnQuantidadeUnidadesStock
        {
            get
            {
                return mLnQuantidadeUnidadesStock;
            }
            set
            {
                if (value > 0) mLnQuantidadeUnidadesStock = value;
            }
        }
        private double mLnQuantidadeUnidadesStock;
        public byte LnTemStockCativo
        {
            get
            {
                return mLnTemStockCativo;
            }
            set
            {
                // Any byte is stored. podeGuardarLn replaces values above 1 with
                // Principal.DefTemStockCativo, and GuardarLnh writes true only for 1.
                mLnTemStockCativo = value;
            }
        }
        private byte mLnTemStockCativo;
        public char LnTipoTransaccao
        {
            get
            {
                return mLnTipoTransaccao;
            }
            set
            {
                // Any char is stored. GuardarLnh maps 'A', 'C', 'D', 'E', 'N', 'T', 'X' and 'Y' to
                // API values. For 'B' and any other char it leaves TipoTransaccao unset.
                mLnTipoTransaccao = value;
            }
        }
        private char mLnTipoTransaccao;

        public string LnUnidade
        {
            get { return mLnUnidade; }
            // Cut to 5 characters; GuardarLnh writes it only when non-empty.
            set
            {
                if (value.Length < 6)
                    mLnUnidade = value;
                else
                    mLnUnidade = value.Substring(0, 5);
            }
        }
        private string mLnUnidade;

        public char LnUnidadePreco
        {
            get
            {
                return mLnUnidadePreco;
            }
            set
            {
                // Only 'S' and 'V' are accepted, mapped by GuardarLnh to stock and sale units. The
                // initial space leaves UnidadePreco unset.
                if (value == 'S' || value == 'V') mLnUnidadePreco = value;
            }
        }
        private char mLnUnidadePreco;

        public decimal LnValor
        {
            get { return mLnValor; }
            // Same positive-only rule as LnPrecoUnitario.
            set { if (value > 0) mLnValor = value; }
        }
        private decimal mLnValor;
        /// <summary>
        /// Grid code and option for colour, with LnTamGrelha and LnTamOpcao for size. For tipolote
        /// 3, podeGuardarLn matches them against the article's vertical and horizontal grids.
        /// </summary>
        public short LnCorGrelha
        { get; set; }
        public short LnCorOpcao { get; set; }
        public short LnTamGrelha { get; set; }
        public short LnTamOpcao { get; set; }
        /// <summary>
        /// Grid codes and positions worked out by podeGuardarLn for tipolote 3. They are reset only
        /// in iniPropriedadesLn, so when a line's grids match neither axis, the positions from the
        /// previous line are passed on.
        /// </summary>
        private short mCGreVert=0;
        private short mCGreHorz=0;
        private short mPosGreVert=0;
        private short mPosGreHorz=0;
        /// <summary>
        /// Texts passed with the grid positions to LoteArtCoresTam; which one goes as colour or
        /// size depends on the grid each option matched.
        /// </summary>
        public string LnCorDescr { get; set; }
        public string LnTamDescr { get; set; }

        #endregion

        /// <summary>
        /// API order header created in the constructor and bound to Principal.mGcoConnection;
        /// GuardarCab, GuardarLnh and Terminar all act on this one record.
        /// </summary>
        private GcoAPIInterfaces.Encomenda_1403001 EncApi;
        /// <summary>
        /// Special-address object taken from EncApi.MoradaEspecial in GuardarMor, after the header
        /// has been recorded.
        /// </summary>
        private GcoAPIInterfaces.EncomendaMora_0801001 EncMorApi;
        /// <summary>
        /// Line object taken from EncApi.Linha on every GuardarLnh call.
        /// </summary>
        private GcoAPIInterfaces.EncomendaLinha_1403001 EncLnhApi;

        /// <summary>
        /// Set only by a podeGuardar call that returns 1; GuardarCab and GuardarLnh return 2 while
        /// it is false. podeGuardarLn neither reads nor sets it.
        /// </summary>
        private bool mValidado;

        /// <summary>
        /// Creates the GCO order through its ProgID, so Principal.mGcoConnection must already be
        /// open.
        /// </summary>
        public Encomenda()
        {
            UltimoErro = "";

            Type Tipo = Principal.TipoProgID("GCOAPI.Encomenda");
            EncApi = (GcoAPIInterfaces.Encomenda_1403001)Activator.CreateInstance(Tipo);
            EncApi.Coneccao = Principal.mGcoConnection;

            iniPropriedades();
        }

        /// <summary>
        /// Puts every header field in its unset state: strings "", dates DateTime.MinValue, numbers
        /// 0 and the fiscal space 'C'. The two yes/no bytes start at 2, meaning not given. It then
        /// resets the line fields. Only the constructor calls it, so one instance serves one order.
        /// </summary>
        void iniPropriedades()
        {
            mValidado = false;
            mTipoLancamento = "";
            mSerieNumeracao = "";
            mNumeroDocumento = 0;
            mCodigoCliente = "";
            mClienteMail = "";
            mClienteNome = "";
            mClienteMorada = "";
            mClienteLocalidade = "";
            mClienteCodigoPostal = "";
            mClienteNif = "";

            mCambioDocumento = 0;
            mCampoVariavel1 = "";
            mCampoVariavel2 = "";
            mCampoVariavel3 = "";
            mCodigoAreaComercial = "";
            mCodigoCondicaoPagamento = "";
            mCodigoMeioExpedicao = "";
            mCodigoMoradaCliente = "";
            mCodigoProcesso = "";
            mCodigoVendedor = "";
            mDataCarga = DateTime.MinValue;
            mDataDesCarga = DateTime.MinValue;
            mDataDocumento = DateTime.MinValue;
            mEspacoFiscal = 'C';
            mLocalDescargaCodigoPais = 0;
            mLocalDescargaMorada = "";
            mLocalDescargaLocalidade = "";
            mLocalDescargaCodigoPostal = "";
            mLocalIniTranspCodigoPais = 0;
            mLocalIniTranspMorada = "";
            mLocalIniTranspLocalidade = "";
            mLocalIniTranspCodigoPostal = "";
            mObservacoes = "";
            mPercentagem = 0;
            mReferenciaCliente = "";
            mSenhaMeioExpedicao = "";
            mTemMoradaEspecial = 2;
            mValoresComIvaIncluido = 2;
            mClienteNome = "";
            mClienteMorada = "";
            mClienteLocalidade = "";
            mClienteCodigoPostal = "";
            iniPropriedadesLn();
        }
        /// <summary>
        /// Resets the line fields, with quantity 1 and the stock flag at 2 (not given). Within this
        /// class it runs only from iniPropriedades, so after a line is saved its values carry over
        /// to the next line unless the caller sets them again.
        /// </summary>
        void iniPropriedadesLn()
        {
            mValidado = false;
            mLnCodigoArmazem = 0;
            mLnCodigoArtigo = "";
            mLnCodigoLote = "";
            mLnCodigoProcesso = "";
            mLnDataLimiteEntrega = DateTime.MinValue;
            mLnDataPrevistaEntrega = DateTime.MinValue;
            mLnDescricao = "";
            mLnMedida1 = 0;
            mLnMedida2 = 0;
            mLnMedida3 = 0;
            mLnMotivoIsencaoIva = "";
            mLnObservacoes = "";
            mLnOrigemDaLinha = ' ';
            mLnPercentagemDesconto1 = 0;
            mLnPercentagemDesconto2 = 0;
            mLnPercentagemDesconto3 = 0;
            mLnPrecoUnitario = 0;
            mLnQuantidade = 1;
            mLnQuantidadeAnulada = 0;
            mLnQuantidadeBonus = 0;
            mLnQuantidadeBonusAnulada = 0;
            mLnQuantidadeUnidadesStock = 0;
            mLnTemStockCativo = 2;
            mLnTipoTransaccao = ' ';
            mLnUnidade = "";
            mLnUnidadePreco = ' ';
            mLnValor = 0;
            LnCorGrelha = 0;
            LnCorOpcao = 0;
            LnTamGrelha = 0;
            LnTamOpcao = 0;
            mCGreVert = 0;
            mCGreHorz = 0;
            mPosGreVert = 0;
            mPosGreHorz = 0;
            LnCorDescr = "";
            LnTamDescr = "";
        }

        /// <summary>
        /// Returns 1 when the header may be saved, 2 when an order with the same number or client
        /// reference already exists, and 0 with UltimoErro set for any other refusal or exception.
        /// Only a return of 1 sets mValidado. Along the way it rewrites fields: defaults, the
        /// resolved client code, assembled postal codes and client-record values.
        /// </summary>
        public byte podeGuardar()
        {
            byte rv = 0;

            try 
            {
                // Defaults fill only empty values, so a type or series accepted by its setter wins
                // over the Principal default.
                if (string.IsNullOrEmpty(mTipoLancamento)) mTipoLancamento = Principal.DefTipoLancamento;
                if (string.IsNullOrEmpty(mSerieNumeracao)) mSerieNumeracao = Principal.DefSerieNumeracao;
                if (string.IsNullOrEmpty(mTipoLancamento) || string.IsNullOrEmpty(mSerieNumeracao))
                {
                    UltimoErro = "Tipo documento ou série documento não indicado";
                    return 0;
                }

                // Only one key is checked for duplicates. A positive number is looked up with
                // existeEncomenda by number; the client reference is used only when the number is
                // 0. For example, number 0 with reference "R1" is looked up by "R1".
                if (mNumeroDocumento > 0) 
                {
                    if (Principal.existeEncomenda(mTipoLancamento, mSerieNumeracao, mNumeroDocumento))
                    {
                        UltimoErro = "Documento " + mTipoLancamento + " " + mSerieNumeracao + "/" + mNumeroDocumento + " já existe no ERP";
                        return 2;
                    }
                }
                else if (!string.IsNullOrEmpty(mReferenciaCliente))
                {
                    if (Principal.existeEncomenda(mTipoLancamento, mSerieNumeracao, mReferenciaCliente))
                    {
                        UltimoErro = "Documento " + mTipoLancamento + " " + mSerieNumeracao + " (ref.) " + mReferenciaCliente + " já existe no ERP";
                        return 2;
                    }
                }
                else
                {
                    UltimoErro = "Número de documento não indicado (NumeroDocumento ou ReferenciaCliente)";
                    return 0;
                }

                Boolean clienteExiste=false;
                string clienteCodigo = "";

                int codigoClienteInt;
                // The code must parse as an integer because GuardarCab writes it with
                // Convert.ToInt32; a non-numeric code is refused here, before any lookup by NIF or
                // mail. An empty code goes on to those lookups and the final-consumer fallback.
                if (!string.IsNullOrEmpty(mCodigoCliente) && !int.TryParse(mCodigoCliente, out codigoClienteInt))
                {
                    UltimoErro = "Código de cliente não é numérico " + mCodigoCliente;
                    return 0;
                }

                // Client resolution tries the given code first, then the NIF, then the mail. Each
                // hit replaces mCodigoCliente with the code found.
                clienteExiste = Principal.existeCliente(mCodigoCliente);
                if (!clienteExiste)
                {
                    clienteCodigo = "";
                    clienteExiste = ZaldaLin.Principal.existeClienteNif(mClienteNif, out clienteCodigo);
                    if (clienteExiste) 
                    { 
                        mCodigoCliente = clienteCodigo;
                    }
                    else 
                    {
                        clienteExiste = ZaldaLin.Principal.existeClienteMail(mClienteMail, out clienteCodigo);
                        if (clienteExiste) mCodigoCliente = clienteCodigo;
                    }
                }

                // A code of "0" always means the final consumer. It is replaced by
                // Principal.DefNumConsumidorFinal and the order is forced to a special address, so
                // name and address become required below.
                if (mCodigoCliente.Equals("0"))
                {
                    mCodigoCliente = Principal.DefNumConsumidorFinal.ToString();
                    mTemMoradaEspecial = 1;
                    clienteExiste = true;
                }

                // With the final-consumer option on, an unknown client falls back the same way
                // instead of failing.
                if (Principal.DefConsumidorFinal && !clienteExiste)
                {
                    mCodigoCliente = Principal.DefNumConsumidorFinal.ToString();
                    mTemMoradaEspecial = 1;
                    clienteExiste = true;
                }

                if (!clienteExiste) 
                { 
                    UltimoErro = "O cliente " + mCodigoCliente + " Nif: " + mClienteNif + " não existe";
                    return 0;
                }

                // Refuses an empty code even when the checks above reported the client as
                // existing.
                if (string.IsNullOrEmpty(mCodigoCliente)) 
                {
                    UltimoErro ="Cliente não indicado no documento";
                    return 0;
                }

                // When ClienteNifOk rejects the NIF for the resolved client, the order switches to
                // a special address. GuardarMor then writes the given name, address and NIF as the
                // order's own address.
                if (!string.IsNullOrEmpty(mClienteNif) && mTemMoradaEspecial != 1)
                {
                    if (!ZaldaLin.Principal.ClienteNifOk(mClienteNif, mCodigoCliente)) mTemMoradaEspecial = 1;
                }

                // On a special address, name and address are mandatory and the other address parts
                // get fallbacks. Area, payment and shipping codes get Principal defaults, because
                // GuardarCab writes these three even when empty in this case.
                if (mTemMoradaEspecial == 1) 
                {
                    if (string.IsNullOrEmpty(mClienteNome)) 
                    { 
                        UltimoErro = "Nome do Cliente não indicado";
                        return 0;
                    }
                    if (string.IsNullOrEmpty(mClienteMorada))
                    {
                        UltimoErro = "Morada do Cliente não indicado";
                        return 0;
                    }
                    // Joins the parts: a number part N and a locality part L give "N L", and L
                    // also becomes the locality when none was given.
                    if (!string.IsNullOrEmpty(this.CabCodigoPostalNum) && !string.IsNullOrEmpty(this.CabCodigoPostalLoc))
                    {
                        mClienteCodigoPostal = this.CabCodigoPostalNum + " " + this.CabCodigoPostalLoc;
                        if (string.IsNullOrEmpty(mClienteLocalidade)) mClienteLocalidade = this.CabCodigoPostalLoc;
                    }
                    
                    // An empty postal code gets a fixed placeholder and an empty locality gets
                    // "Desconhecido", so the special address is written without empty parts.
                    if (string.IsNullOrEmpty(mClienteCodigoPostal)) { 
                        mClienteCodigoPostal = "0000-000 ";
                    }

                    if (string.IsNullOrEmpty(mClienteLocalidade)) 
                    { 
                        mClienteLocalidade = "Desconhecido";
                    }


                    if (string.IsNullOrEmpty(mCodigoAreaComercial)) mCodigoAreaComercial = Principal.DefCodigoAreaComercial;

                    if (string.IsNullOrEmpty(mCodigoCondicaoPagamento)) mCodigoCondicaoPagamento = Principal.DefCodigoCondicaoPagamento;

                    if (string.IsNullOrEmpty(mCodigoMeioExpedicao)) mCodigoMeioExpedicao = Principal.DefCodigoMeioExpedicaoOpt;
                }

                if (string.IsNullOrEmpty(mCodigoVendedor)) mCodigoVendedor = Principal.DefCodigoVendedor;

                // A value of 2 or above becomes 1 or 0 according to
                // Principal.DefValComIvaIncluido.
                if (mValoresComIvaIncluido > 1) mValoresComIvaIncluido = (byte) (Principal.DefValComIvaIncluido ? 1 : 0);

                // Transport-start and unloading postal codes are joined the same way for every
                // order, not only for special addresses.
                if (!string.IsNullOrEmpty(this.CabLocalIniTranspCodigoPostalNum) && !string.IsNullOrEmpty(this.CabLocalIniTranspCodigoPostalLoc))
                {
                    mLocalIniTranspCodigoPostal = this.CabLocalIniTranspCodigoPostalNum + " " + this.CabLocalIniTranspCodigoPostalLoc;
                    if (string.IsNullOrEmpty(mLocalIniTranspLocalidade)) mLocalIniTranspLocalidade = this.CabLocalIniTranspCodigoPostalLoc;
                }
                if (!string.IsNullOrEmpty(this.CabLocalDescargaCodigoPostalNum) && !string.IsNullOrEmpty(this.CabLocalDescargaCodigoPostalLoc))
                {
                    mLocalDescargaCodigoPostal = this.CabLocalDescargaCodigoPostalNum + " " + this.CabLocalDescargaCodigoPostalLoc;
                    if (string.IsNullOrEmpty(mLocalDescargaLocalidade)) mLocalDescargaLocalidade = this.CabLocalDescargaCodigoPostalLoc;
                }

                // With DefFichaCli set, a successful dadosCliente replaces area, payment, shipping
                // and vendor with the client record's values. This overrides both caller values
                // and the defaults above; when dadosCliente fails they stay.
                if (Principal.DefFichaCli)
                {
                    string aCodigoAreaComercial="";
                    string aCodigoVendedor="";
                    string aCodigoCondicaoPagamento="";
                    string aCodigoMeioExpedicao="";
                    if (Principal.dadosCliente(mCodigoCliente, out aCodigoAreaComercial, out aCodigoVendedor, out aCodigoCondicaoPagamento, out aCodigoMeioExpedicao))
                    {
                        mCodigoAreaComercial = aCodigoAreaComercial;
                        mCodigoCondicaoPagamento = aCodigoCondicaoPagamento;
                        mCodigoMeioExpedicao = aCodigoMeioExpedicao;
                        mCodigoVendedor = aCodigoVendedor;
                    }
                }

                // Reached only after every check has passed, which is what GuardarCab and
                // GuardarLnh rely on.
                rv = 1;
                mValidado = true;

            }
            catch (Exception e)
            {
                // On an exception, rv stays 0 and mValidado keeps its previous value. The message
                // records source, HResult and the method name.
                UltimoErro = e.Message+"-"+e.Source+" : "+e.HResult+" :: ZaldaLin.Encomenda.podeGuardar";
            }
            return rv;

        }

        /// <summary>
        /// Writes the header to the ERP. It returns 2 when podeGuardar has not succeeded and 0 with
        /// UltimoErro set on failure. Otherwise it returns 1 or, for a special address, the result
        /// of GuardarMor.
        /// </summary>
        public byte GuardarCab()
        {

            byte rv = 0;
            if (!mValidado) return 2;
            
            try
            {
                // InserirNovo starts the record, and type and series are set before
                // EncApi.NumeroDocumento is read. If the caller asked for 15 and the API reports
                // 14, the method returns 0 before Gravar.
                EncApi.InserirNovo();
                EncApi.TipoLancamento = mTipoLancamento;
                EncApi.SerieNumeracao = mSerieNumeracao;
                if (mNumeroDocumento > 0) 
                {
                    if (mNumeroDocumento != EncApi.NumeroDocumento) 
                    {
                        UltimoErro = "Número de documento não é sequencial: Numero esperado: " + mNumeroDocumento + " Número API : " + EncApi.NumeroDocumento;
                        return 0;
                    }
                }
                EncApi.ReferenciaCliente = mReferenciaCliente;
                // Convert.ToInt32 needs a numeric code; podeGuardar refuses non-numeric codes
                // given by the caller.
                EncApi.CodigoCliente = Convert.ToInt32(mCodigoCliente);
                if (mCambioDocumento > 0) EncApi.CambioDocumento = mCambioDocumento;
                EncApi.CampoVariavel1 = mCampoVariavel1;
                EncApi.CampoVariavel2 = mCampoVariavel2;
                EncApi.CampoVariavel3 = mCampoVariavel3;
                // For a special address the three codes are written even when empty. Otherwise
                // only non-empty codes are written, so the record keeps its own values.
                if (mTemMoradaEspecial == 1)
                    {
                    EncApi.CodigoAreaComercial = mCodigoAreaComercial;
                    EncApi.CodigoCondicaoPagamento = mCodigoCondicaoPagamento;
                    EncApi.CodigoMeioExpedicao = mCodigoMeioExpedicao;
                } else {
                    if (!string.IsNullOrEmpty(mCodigoAreaComercial)) EncApi.CodigoAreaComercial = mCodigoAreaComercial;
                    if (!string.IsNullOrEmpty(mCodigoCondicaoPagamento)) EncApi.CodigoCondicaoPagamento = mCodigoCondicaoPagamento;
                    if (!string.IsNullOrEmpty(mCodigoMeioExpedicao)) EncApi.CodigoMeioExpedicao = mCodigoMeioExpedicao;

                }
                // When the vendor is empty, for instance because the client record gave none,
                // Principal.DefCodigoVendedor is used if it is set.
                if (!string.IsNullOrEmpty(mCodigoVendedor)) EncApi.CodigoVendedor = mCodigoVendedor;
                else
                    if (!string.IsNullOrEmpty(Principal.DefCodigoVendedor)) EncApi.CodigoVendedor = Principal.DefCodigoVendedor;
                EncApi.CodigoMoradaCliente = mCodigoMoradaCliente;
                EncApi.CodigoProcesso = mCodigoProcesso;
                // Dates left at DateTime.MinValue are not written, so the record keeps its own.
                if (mDataDocumento != DateTime.MinValue) EncApi.DataDocumento = mDataDocumento;
                if (mDataCarga != DateTime.MinValue) EncApi.DataCarga = mDataCarga;
                if (mDataDesCarga != DateTime.MinValue) EncApi.DataDesCarga = mDataDesCarga;
                // Only 'C', 'A' and 'M' can reach here, since the setter rejects any other value.
                switch (mEspacoFiscal)
                {
                    case 'C':
                        EncApi.EspacoFiscal = GcoAPIInterfaces.sgEspacoFiscal_0801001.sgContinente;
                        break;
                    case 'M':
                        EncApi.EspacoFiscal = GcoAPIInterfaces.sgEspacoFiscal_0801001.sgMadeira;
                        break;
                    case 'A':
                        EncApi.EspacoFiscal = GcoAPIInterfaces.sgEspacoFiscal_0801001.sgAcores;
                        break;

                    default:

                        break;
                }

                // Unloading and transport-start fields are written only when given.
                if (mLocalDescargaCodigoPais > 0) EncApi.LocalDescargaCodigoPais = mLocalDescargaCodigoPais;
                if (!string.IsNullOrEmpty(mLocalDescargaMorada)) EncApi.LocalDescargaMorada = mLocalDescargaMorada;
                if (!string.IsNullOrEmpty(mLocalDescargaLocalidade)) EncApi.LocalDescargaLocalidade = mLocalDescargaLocalidade;
                if (!string.IsNullOrEmpty(mLocalDescargaCodigoPostal)) EncApi.LocalDescargaCodigoPostal = mLocalDescargaCodigoPostal;

                if (mLocalIniTranspCodigoPais > 0) EncApi.LocalIniTranspCodigoPais = mLocalIniTranspCodigoPais;
                if (!string.IsNullOrEmpty(mLocalIniTranspMorada)) EncApi.LocalIniTranspMorada = mLocalIniTranspMorada;
                if (!string.IsNullOrEmpty(mLocalIniTranspLocalidade)) EncApi.LocalIniTranspLocalidade = mLocalIniTranspLocalidade;
                if (!string.IsNullOrEmpty(mLocalIniTranspCodigoPostal)) EncApi.LocalIniTranspCodigoPostal = mLocalIniTranspCodigoPostal;

                // Reads the country back from EncApi, so any country the record already holds is
                // kept; only 0 becomes Principal.DefPaisDocumento.
                if (EncApi.LocalDescargaCodigoPais == 0) EncApi.LocalDescargaCodigoPais = Principal.DefPaisDocumento;
                if (EncApi.LocalIniTranspCodigoPais == 0) EncApi.LocalIniTranspCodigoPais = Principal.DefPaisDocumento;
                
                EncApi.Observacoes = mObservacoes;
                EncApi.Percentagem = mPercentagem;
                if (!string.IsNullOrEmpty(mSenhaMeioExpedicao)) EncApi.SenhaMeioExpedicao = mSenhaMeioExpedicao;
                // The yes/no bytes become booleans, with only 1 giving true.
                EncApi.TemMoradaEspecial = mTemMoradaEspecial == 1;
                EncApi.ValoresComIvaIncluido = mValoresComIvaIncluido == 1;
                // Fechado is set to true before Gravar records the header.
                EncApi.Fechado = true;
                EncApi.Gravar(); 
                rv = 1;
                // GuardarMor runs after Gravar, so when it fails the header is already recorded
                // but 0 is returned.
                if (mTemMoradaEspecial == 1) rv = this.GuardarMor();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + " :: ZaldaLin.Encomenda.GuardarCab";
            }
            return rv;
        }

        /// <summary>
        /// Fills name, address, locality, postal code and NIF on the special-address object of the
        /// recorded header and saves it. It returns 1, or 0 with UltimoErro set when an exception
        /// occurs.
        /// </summary>
        byte GuardarMor()
        {

            byte rv = 0;
 
            try
            {
                EncMorApi = EncApi.MoradaEspecial;
                EncMorApi.Nome = mClienteNome;
                EncMorApi.Morada = mClienteMorada;
                EncMorApi.Localidade = mClienteLocalidade;
                EncMorApi.CodigoPostal = mClienteCodigoPostal;
                EncMorApi.NumeroContribuinte = mClienteNif;
                EncMorApi.Gravar();
                rv = 1;
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + " :: ZaldaLin.Encomenda.GuardarMor";
            }
            return rv;

        }

        /// <summary>
        /// Checks and completes the current line fields. It returns 1 when the line may be saved
        /// and 0 with UltimoErro set otherwise. A line without an article but with a description
        /// passes at once as a text line. Article lines are checked for existence and lot rules,
        /// then process, description, quantity and stock flag are completed.
        /// </summary>
        public byte podeGuardarLn()
        {
            byte rv = 0;
            byte tipolote=0;
            bool temLoteTab=false;
            bool temLoteEnc = false;
            short codigoGrelhaVertical=0;
            short codigoGrelhaHorizontal=0;

            try
            {
                // A warehouse of 0, which means no accepted code was set, becomes
                // Principal.DefCodigoArmazem.
                if (this.mLnCodigoArmazem == 0) 
                    mLnCodigoArmazem = ZaldaLin.Principal.DefCodigoArmazem;

                if (string.IsNullOrEmpty( mLnCodigoArtigo) ){
                    if (string.IsNullOrEmpty(mLnDescricao)) 
                    {
                        UltimoErro = "Linha sem dados";
                        return 0;
                    }
                }
                else
                {
                    if (!ZaldaLin.Principal.existeArtigo(mLnCodigoArtigo)) {
                        UltimoErro = "Artigo " + mLnCodigoArtigo + "  não existe ou é inválido";
                        return 0;
                    }
                    // ArtigoComLotes reports whether the article uses lots. It also fills the lot
                    // type, whether lots must exist in the lot table, and the article's vertical
                    // and horizontal grid codes.
                    temLoteEnc = ZaldaLin.Principal.ArtigoComLotes(mLnCodigoArtigo, out tipolote, 
                        out temLoteTab,out codigoGrelhaVertical,out codigoGrelhaHorizontal);
                    // Articles without lot control never carry a lot, whatever the caller set.
                    if (!temLoteEnc) mLnCodigoLote = "";
                    else
                    {
                        // For tipolote 3, the lot is built from grid positions instead of taken
                        // from LnCodigoLote. Colour is tried against the vertical grid, then the
                        // horizontal; size is tried against the horizontal, then the vertical.
                        // Size therefore overwrites the horizontal slot when both match it.
                        // Example: vertical grid 5, horizontal grid 7, colour grid 5 option 2,
                        // size grid 7 option 4. This gives vertical position 2 with the colour
                        // text and horizontal position 4 with the size text.
                        if (tipolote == 3)
                        {
                            string aCorDescr = "";
                            string aTamDescr = "";
                            if (this.LnCorGrelha == codigoGrelhaVertical)
                            {
                                mCGreVert = this.LnCorGrelha;
                                mPosGreVert = this.LnCorOpcao;
                                aCorDescr = LnCorDescr;
                            }
                            else
                                if (this.LnCorGrelha == codigoGrelhaHorizontal)
                                {
                                    mCGreHorz = this.LnCorGrelha;
                                    mPosGreHorz = this.LnCorOpcao;
                                    aTamDescr = LnCorDescr;
                                }
                            if (this.LnTamGrelha == codigoGrelhaHorizontal)
                            {
                                mCGreHorz = this.LnTamGrelha;
                                mPosGreHorz = this.LnTamOpcao;
                                aTamDescr = LnTamDescr;
                            }
                            else
                                if (this.LnTamGrelha == codigoGrelhaVertical)
                                {
                                    mCGreVert = this.LnTamGrelha;
                                    mPosGreVert = this.LnTamOpcao;
                                    aCorDescr = LnTamDescr;
                                }

                            mLnCodigoLote = ZaldaLin.Principal.LoteArtCoresTam(mLnCodigoArtigo, mPosGreVert, mPosGreHorz, aCorDescr, aTamDescr);

                        }

                        // A lot-managed article must end up with a lot, whether given by the
                        // caller or built from the grids.
                        if (string.IsNullOrEmpty(mLnCodigoLote))
                        {
                            UltimoErro = "Artigo " + mLnCodigoArtigo + " tem controlo de lotes, mas lote está VAZIO";
                            return 0;
                         }
                    }
                
                    // For lot types other than 3 with the lot-table flag, existeLoteTab must
                    // accept the article and lot; otherwise the line is refused.
                    if (temLoteEnc && temLoteTab && tipolote != 3)
                    {
                        if (!ZaldaLin.Principal.existeLoteTab(mLnCodigoArtigo, mLnCodigoLote))
                        {
                            UltimoErro = "Lote não existe e não foi possivel criar o lote " + mLnCodigoLote +
                                " para o artigo " + mLnCodigoArtigo;
                            return 0;
                        }
                    }
                    // An article line without its own process inherits the header process.
                    if (string.IsNullOrEmpty(mLnCodigoProcesso) && !string.IsNullOrEmpty(mCodigoProcesso)) 
                        mLnCodigoProcesso = mCodigoProcesso;

                    if (!string.IsNullOrEmpty(mLnDescricao))
                    {
                        // Article line descriptions are cut to 40 characters here, below the
                        // setter's 80.
                        if (mLnDescricao.Length > 40) mLnDescricao = mLnDescricao.Substring(0, 40);
                    }

                    if (mLnQuantidade == 0) mLnQuantidade = 1;

                    // A stock flag of 2 or above becomes 1 or 0 from Principal.DefTemStockCativo.
                    if (mLnTemStockCativo > 1) mLnTemStockCativo = (byte) (Principal.DefTemStockCativo ? 1 : 0);
                }
                rv = 1;

            }
            catch (Exception e)
            {
                // On an exception, rv stays 0 and UltimoErro gets the message, source and HResult.
                UltimoErro = e.Message+"-"+e.Source+" : "+e.HResult+" :: ZaldaLin.Encomenda.GuardarMor";
            }
            return rv;

        }

        /// <summary>
        /// Adds one line to the header held in EncApi; returns 2 if the header was not validated,
        /// 1 when the line was written and 0 with UltimoErro set when the write failed.
        /// </summary>
        public byte GuardarLnh()
        {

            byte rv = 0;
            if (!mValidado) return 2;

            try
            {
                // Each call takes the line object from EncApi and inserts a new line on the record
                // EncApi currently holds.
                EncLnhApi = EncApi.Linha;
                EncLnhApi.InserirNovo();
                // A text-only line gets only its description and quantity 0; every other line
                // field is skipped.
                if (string.IsNullOrEmpty(mLnCodigoArtigo))
                {
                    EncLnhApi.Descricao = mLnDescricao;
                    EncLnhApi.Quantidade = 0;
                }
                else
                {
                    EncLnhApi.CodigoArmazem = mLnCodigoArmazem;
                    EncLnhApi.CodigoArtigo = mLnCodigoArtigo;
                    EncLnhApi.CodigoLote = mLnCodigoLote;
                    EncLnhApi.CodigoProcesso = mLnCodigoProcesso;
                    // Delivery dates left at DateTime.MinValue are not written.
                    if(mLnDataLimiteEntrega != DateTime.MinValue) EncLnhApi.DataLimiteEntrega = mLnDataLimiteEntrega;
                    if (mLnDataPrevistaEntrega != DateTime.MinValue) EncLnhApi.DataPrevistaEntrega = mLnDataPrevistaEntrega;
                    if (mLnMedida1 > 0)
                        EncLnhApi.Medida1 = mLnMedida1;

                    if (mLnMedida2 > 0)
                        EncLnhApi.Medida2 = mLnMedida2;

                    if (mLnMedida3 > 0)
                        EncLnhApi.Medida3 = mLnMedida3;

                    // TaxaIva is read after article, warehouse, lot and process have been
                    // assigned. The exemption reason is set only on zero-rate lines: first the
                    // given code, then Principal.DefMotivoIsencaoIva if the line still has none.
                    if (EncLnhApi.TaxaIva == 0)
                    {
                        if (!string.IsNullOrEmpty(mLnMotivoIsencaoIva)) EncLnhApi.MotivoIsencaoIva = mLnMotivoIsencaoIva;
                        if (string.IsNullOrEmpty(EncLnhApi.MotivoIsencaoIva)) EncLnhApi.MotivoIsencaoIva = Principal.DefMotivoIsencaoIva;
                    }
                    EncLnhApi.Observacoes = mLnObservacoes;
                    EncLnhApi.Quantidade = mLnQuantidade;
                    // Discounts are always written as fractions, so 0 clears any discount on the
                    // new line.
                    EncLnhApi.PercentagemDesconto1 = mLnPercentagemDesconto1;
                    EncLnhApi.PercentagemDesconto2 = mLnPercentagemDesconto2;
                    EncLnhApi.PercentagemDesconto3 = mLnPercentagemDesconto3;
                    if (mLnQuantidadeAnulada > 0) EncLnhApi.QuantidadeAnulada = mLnQuantidadeAnulada;
                    if (mLnQuantidadeBonus > 0) EncLnhApi.QuantidadeBonus = mLnQuantidadeBonus;
                    if (mLnQuantidadeBonusAnulada > 0) EncLnhApi.QuantidadeBonusAnulada = mLnQuantidadeBonusAnulada;
                    if (mLnQuantidadeUnidadesStock > 0) EncLnhApi.QuantidadeUnidadesStock = mLnQuantidadeUnidadesStock;
                    EncLnhApi.TemStockCativo = mLnTemStockCativo == 1;
                    // Letters outside the mapped set, including 'B' and the initial space, leave
                    // TipoTransaccao as the line object has it.
                    switch (mLnTipoTransaccao)
                    {
                        case 'A':
                            EncLnhApi.TipoTransaccao = GcoAPIInterfaces.sgTipoTransaccaoVenda_0801001.sgTransporteIntracomunitario;
                            break;
                        case 'B':
                            break;
                        case 'C':
                            EncLnhApi.TipoTransaccao = GcoAPIInterfaces.sgTipoTransaccaoVenda_0801001.sgCEE;
                            break;
                        case 'D':
                            EncLnhApi.TipoTransaccao = GcoAPIInterfaces.sgTipoTransaccaoVenda_0801001.sgNacionalNotaCredito;
                            break;
                        case 'E':
                            EncLnhApi.TipoTransaccao = GcoAPIInterfaces.sgTipoTransaccaoVenda_0801001.sgEstranjeiro;
                            break;
                        case 'N':
                            EncLnhApi.TipoTransaccao = GcoAPIInterfaces.sgTipoTransaccaoVenda_0801001.sgNacional;
                            break;
                        case 'T':
                            EncLnhApi.TipoTransaccao = GcoAPIInterfaces.sgTipoTransaccaoVenda_0801001.sgBemIntraComunitario;
                            break;
                        case 'X':
                            EncLnhApi.TipoTransaccao = GcoAPIInterfaces.sgTipoTransaccaoVenda_0801001.sgExportação;
                            break;
                        case 'Y':
                            EncLnhApi.TipoTransaccao = GcoAPIInterfaces.sgTipoTransaccaoVenda_0801001.sgIvaLiquidadoAdquirente;
                            break;

                        default:

                            break;
                    }
                    if (!string.IsNullOrEmpty(mLnUnidade)) EncLnhApi.Unidade = mLnUnidade;
                    switch (mLnUnidadePreco)
                    {
                        case 'S':
                            EncLnhApi.UnidadePreco = GcoAPIInterfaces.sgUnidadePrecoVenda_0801001.sgUnidadeStock;
                            break;
                        case 'V':
                            EncLnhApi.UnidadePreco = GcoAPIInterfaces.sgUnidadePrecoVenda_0801001.sgUnidadeVenda;
                            break;
                        default:
                            break;
                    }

                    // Price and value are written only when positive; otherwise the line object
                    // keeps its own.
                    if (mLnPrecoUnitario > 0) EncLnhApi.PrecoUnitario = mLnPrecoUnitario;
                    if (mLnValor > 0) EncLnhApi.Valor = mLnValor;
                }
                // Gravar saves the line; any exception returns 0 with UltimoErro set.
                EncLnhApi.Gravar();
                rv = 1;
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + " :: ZaldaLin.Encomenda.GuardarLnh";
            }
            return rv;

        }

        /// <summary>
        /// Saves the header record once more when EncApi.Status is not sgEmpty, normally after all
        /// lines. It returns nothing, so a failure shows only in UltimoErro.
        /// </summary>
        public void Terminar()
        {
            try
            {
                if (EncApi.Status != eRecordStatus_0801001.sgEmpty) EncApi.Gravar();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + " :: ZaldaLin.Encomenda.Terminar";
            }

        }

    }
}
