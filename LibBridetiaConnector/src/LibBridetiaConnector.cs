/*
 * Converts the rows of an OLE DB data reader into an indented JSON text, and defines two plain
 * string-only data holders for commercial documents. DataWriteJson reads the reader it is given
 * once, writes every non-empty cell as a trimmed string with some per-type formatting, and then
 * closes the reader. Documento keeps header fields plus one line, one size/colour entry and one
 * lot entry at a time, all set to fixed defaults by its constructor. DocumentoOc is filled one
 * named field at a time through setValor, so the order in which fields arrive decides the names
 * and notes it builds.
 */
using System;
using System.Text;
using System.IO;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data;
using System.Security.Cryptography;
using System.Data.OleDb;
using Newtonsoft.Json;

namespace LibBridetiaConnector {
    /// <summary>
    /// Holds one reader and turns it into JSON. Set SqlReader, call serializeJson once, then read
    /// UltErro and ComDados to learn what happened.
    /// </summary>
    public class DataWriteJson {

        /// <summary>
        /// Consumed by serializeJson. That method closes and disposes it on success, so a new
        /// reader must be assigned before each further call.
        /// </summary>
        private OleDbDataReader sqlReader;
        /// <summary>
        /// Set to an empty string only by the constructor and filled only by the catch block. A
        /// successful call does not clear it, so an old message stays until overwritten.
        /// </summary>
        private string vErro;
        /// <summary>
        /// Starts false and is set to true only when serializeJson finds rows. A later call on an
        /// empty reader does not set it back to false.
        /// </summary>
        private Boolean vComDados;

        public string UltErro {
            get {
                return vErro;
            }
            set {
                vErro = value;
            }
        }

        public bool ComDados {
            get {
                return vComDados;
            }
            set {
                vComDados = value;
            }
        }

        public OleDbDataReader SqlReader {
            get {
                return sqlReader;
            }
            set {
                sqlReader = value;
            }
        }

        /// <summary>
        /// Returns the JSON text, or an empty string when the reader is null, has no rows, or the
        /// write fails. A failure leaves a message in UltErro.
        /// </summary>
        public string serializeJson() {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            string retorno = "";
            JsonWriter jsonWriter = new JsonTextWriter(sw);
            // Indented formatting puts line breaks and spaces into the result, so callers
            // comparing or embedding the text get a multi-line string.
            jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;

            try {
                // With a null reader nothing is written or closed, and the method returns an empty
                // string without touching UltErro or ComDados.
                if (sqlReader != null) {
                    String tst;
                    // Without rows the reader is still closed and disposed (else branch), and the
                    // result stays an empty string rather than an object with an empty array.
                    if (sqlReader.HasRows) {
                        ComDados = true;
                        // Produces the shape {"Tabela":[{col:value,...},{...}]}, with one object
                        // per row, in the order the reader returns them.
                        jsonWriter.WriteStartObject();
                        jsonWriter.WritePropertyName("Tabela");
                        jsonWriter.WriteStartArray();
                        while (sqlReader.Read()) {
                            jsonWriter.WriteStartObject();
                            // Each column becomes one property in the reader's column order, so a
                            // row object always has FieldCount entries, some of them null.
                            for (int i = 0; i < sqlReader.FieldCount; i++) {
                                String columnName = sqlReader.GetName(i);
                                // A column with an empty name, such as an unaliased expression, is
                                // written under the fixed key ColunasemNome.
                                if (columnName != "")
                                    jsonWriter.WritePropertyName(columnName);
                                else
                                    jsonWriter.WritePropertyName("ColunasemNome");
                                // GetValue returns DBNull for database nulls, and its ToString
                                // gives an empty string, so those cells end up as JSON null below.
                                // Other values are formatted with the current culture before any
                                // fix-up.
                                tst = sqlReader.GetValue(i).ToString();
                                if (tst != null) {
                                    // Trimming turns whitespace-only cells into empty strings,
                                    // which are then written as null. It also strips the padding
                                    // from fixed-width text columns.
                                    tst = tst.Trim();
                                    if (!(tst.Equals(""))) {
                                        // The branch is chosen by the exact full name of the
                                        // column's CLR type. Any type not listed keeps its trimmed
                                        // ToString text unchanged.
                                        String colType = sqlReader.GetFieldType(i).FullName;
                                        // A culture that uses a comma as decimal separator renders
                                        // 3.5 as "3,5". The Replace turns this into "3.5".
                                        if (colType.Equals("System.Double")) {
                                            // Correção p/ nao aparecer virgulas
                                            tst = tst.Replace(",", ".");
                                        } else if (colType.Equals("System.Currency")) {
                                            // Correção p/ nao aparecer virgulas
                                            tst = tst.Replace(",", ".");
                                        } else if (colType.Equals("System.Date")) {
                                            // Only the date part is kept in year-month-day form,
                                            // and the time of day is dropped. This re-reads the
                                            // cell with GetDateTime instead of using the text
                                            // already in tst.
                                            tst = String.Format("{0:yyyy-MM-dd}", sqlReader.GetDateTime(i));
                                        } else if (colType.Equals("System.DateTime")) {
                                            tst = String.Format("{0:yyyy-MM-dd}", sqlReader.GetDateTime(i));
                                        } else if (colType.Equals("System.DateTime2")) {
                                            tst = String.Format("{0:yyyy-MM-dd}", sqlReader.GetDateTime(i));
                                        }
                                        else if (colType.Equals("System.Time")) {
                                            tst = String.Format("{0:yyyy-MM-dd}", sqlReader.GetDateTime(i));
                                        } else if (colType.Equals("System.Decimal")) {
                                            // Correção p/ nao aparecer virgulas
                                            tst = tst.Replace(",", ".");
                                        } else if (colType.Equals("System.Boolean")) {
                                            // Booleans are written as the strings "1" and "0", not
                                            // as JSON true and false.
                                            if (sqlReader.GetBoolean(i))
                                                tst = "1";
                                            else
                                                tst = "0";
                                        }
                                        // Every value, numbers included, is written as a JSON
                                        // string. A decimal 12,50 therefore appears as "12.50",
                                        // quoted.
                                        jsonWriter.WriteValue(tst);
                                    } else {
                                        // Empty or whitespace-only text, including database nulls,
                                        // is written as JSON null instead of "".
                                        jsonWriter.WriteNull();
                                    }
                                } else
                                    jsonWriter.WriteNull();
                            }
                            jsonWriter.WriteEndObject();
                        }
                        // Closes the Tabela array and then the outer object, so the text is
                        // complete JSON before it is taken from the builder.
                        jsonWriter.WriteEndArray();
                        jsonWriter.WriteEndObject();

                        // The result is taken only here, after the closing tokens. An exception
                        // earlier in the loop therefore returns an empty string, never partial
                        // JSON.
                        retorno = sb.ToString();
                        // Closing and disposing here makes the reader single-use. Any other code
                        // that still holds the same reader cannot read from it afterwards.
                        sqlReader.Close();
                        sqlReader.Dispose();

                    } else {
                        sqlReader.Close();
                        sqlReader.Dispose();
                    }
                }
            }
            catch (Exception ex) {
                // The message has the form "Message-Source : HResult ::
                // DataWriteJson.serializeJson", which lets callers see where in the library the
                // failure happened.
                vErro = ex.Message + "-" + ex.Source + " : " + ex.HResult.ToString() + " :: DataWriteJson.serializeJson";
                // The reader is closed but not disposed on failure, and the return value stays the
                // empty string set at the start.
                if (sqlReader != null) sqlReader.Close();
            } 
                return retorno;
        }
        /// <summary>
        /// Starts with no error text and ComDados false, so a caller that never calls serializeJson
        /// sees an empty, error-free state.
        /// </summary>
        public DataWriteJson() {
            vComDados = false;
            vErro = "";
        }

    }

    /// <summary>
    /// Holds one document's header fields as strings, plus single working copies of a line, a
    /// size/colour entry and a lot entry. The constructor gives every property and struct field a
    /// non-null value.
    /// </summary>
    public class Documento {
        /// <summary>
        /// One size/colour quantity for an article on a given line. Quantities are kept as text and
        /// start as "0".
        /// </summary>
        public struct tamanhoscores {
            public string numlinha;
            public string refartigo;
            public string corartigo;
            public string tamartigo;
            public string quantidade;
            public string qtdbonus;
        }
        /// <summary>
        /// A struct field, so copying tamcor into a local variable and changing the copy does not
        /// change this document. Members must be set through the field itself.
        /// </summary>
        public tamanhoscores tamcor;

        /// <summary>
        /// Lot, manufacture/expiry data and serial number for one article on a given line, with its
        /// quantities kept as text.
        /// </summary>
        public struct lotes {
            public string numlinha;
            public string refartigo;
            public string lote;
            public string data_fabrico;
            public string data_validade;
            public string num_serie;
            public string quantidade;
            public string qtdbonus;
        }
        /// <summary>
        /// Like tamcor, a value-type field: assigning it elsewhere copies it, and only one lot
        /// entry is held per document at a time.
        /// </summary>
        public lotes lote;

        /// <summary>
        /// One document line with price, discounts, tax and totals, all kept as strings. Numeric
        /// members start as "0" and text members start as "".
        /// </summary>
        public struct linhas {
            public string numlinha;
            public string refartigo;
            public string preco;
            public string quantidade;
            public string qtdbonus;
            public string desconto1;
            public string desconto2;
            public string observacoes;
            public string descfinanc;
            public string descriart;
            public string iva;
            public string codiva;
            public string tipodocorigem;
            public string numdocorigem;
            public string serieorigem;
            public string unidade;
            public string docorigem;
            public string precouniliq;
            public string totaldesc;
            public string totaliva;
            public string totalliq;
            public string motiseniva;
        }
        /// <summary>
        /// Only one line is held. Callers that process several lines must refill this field for
        /// each one, because there is no collection of lines here.
        /// </summary>
        public linhas linha;

        private string dtipodoc;
        public string tipodoc {
            get {
                return dtipodoc;
            }
            set {
                dtipodoc = value;
            }
        }
        private string dnumdoc;
        public string numdoc {
            get {
                return dnumdoc;
            }
            set {
                dnumdoc = value;
            }
        }
        private string dserie;
        public string serie {
            get {
                return dserie;
            }
            set {
                dserie = value;
            }
        }

        private string dvendedor;
        public string vendedor {
            get {
                return dvendedor;
            }
            set {
                dvendedor = value;
            }
        }

        private string dcliente;
        public string cliente {
            get {
                return dcliente;
            }
            set {
                dcliente = value;
            }
        }
        private string ddesccliente;

        public string desccliente {
            get {
                return ddesccliente;
            }
            set {
                ddesccliente = value;
            }
        }

        private string ddescpagamento;
        public string descpagamento {
            get {
                return ddescpagamento;
            }
            set {
                ddescpagamento = value;
            }
        }

        private string ddatadoc;
        public string datadoc {
            get {
                return ddatadoc;
            }
            set {
                ddatadoc = value;
            }
        }


        private string ddataentrega;
        public string dataentrega {
            get {
                return ddataentrega;
            }
            set {
                ddataentrega = value;
            }
        }

        private string dmorada;
        public string morada {
            get {
                return dmorada;
            }
            set {
                dmorada = value;
            }
        }

        private string dmodoexp;
        public string modoexp {
            get {
                return dmodoexp;
            }
            set {
                dmodoexp = value;
            }
        }
        private string dmodopagamento;
        public string modopagamento {
            get {
                return dmodopagamento;
            }
            set {
                dmodopagamento = value;
            }
        }

        private string dtotaliliq;
        public string totaliliq {
            get {
                return dtotaliliq;
            }
            set {
                dtotaliliq = value;
            }
        }

        private string dtotaldesc;
        public string totaldesc {
            get {
                return dtotaldesc;
            }
            set {
                dtotaldesc = value;
            }
        }
        private string dtotaliva;
        public string totaliva {
            get {
                return dtotaliva;
            }
            set {
                dtotaliva = value;
            }
        }
        private string dtotal;
        public string total {
            get {
                return dtotal;
            }
            set {
                dtotal = value;
            }
        }

        private string dmodificado;
        public string modificado {
            get {
                return dmodificado;
            }
            set {
                dmodificado = value;
            }
        }

        private string dhashcontrol;
        public string hashcontrol {
            get {
                return dhashcontrol;
            }
            set {
                dhashcontrol = value;
            }
        }

        private string dhash;
        public string hash {
            get {
                return dhash;
            }
            set {
                dhash = value;
            }
        }
        private string dmatricula;
        public string matricula {
            get {
                return dmatricula;
            }
            set {
                dmatricula = value;
            }
        }
        private string dlocalcarga;
        public string localcarga {
            get {
                return dlocalcarga;
            }
            set {
                dlocalcarga = value;
            }
        }
        private string ddatacarga;
        public string datacarga {
            get {
                return ddatacarga;
            }
            set {
                ddatacarga = value;
            }
        }
        private string dlocaldescarga;
        public string localdescarga {
            get {
                return dlocaldescarga;
            }
            set {
                dlocaldescarga = value;
            }
        }
        private string ddatadescarga;
        public string datadescarga {
            get {
                return ddatadescarga;
            }
            set {
                ddatadescarga = value;
            }
        }
        private string ddoc_original;
        public string doc_original {
            get {
                return ddoc_original;
            }
            set {
                ddoc_original = value;
            }
        }

        private string dtotalliq;
        public string totalliq {
            get {
                return dtotalliq;
            }
            set {
                dtotalliq = value;
            }
        }

        private string dclinif;
        public string clinif {
            get {
                return dclinif;
            }
            set {
                dclinif = value;
            }
        }

        private string dclinome;
        public string clinome {
            get {
                return dclinome;
            }
            set {
                dclinome = value;
            }
        }
        private string dclimorada;
        public string climorada {
            get {
                return dclimorada;
            }
            set {
                dclimorada = value;
            }
        }
        private string dclilocalidade;
        public string clilocalidade {
            get {
                return dclilocalidade;
            }
            set {
                dclilocalidade = value;
            }
        }
        private string dclicodpostal;
        public string clicodpostal {
            get {
                return dclicodpostal;
            }
            set {
                dclicodpostal = value;
            }
        }
        private string dentnome;
        public string entnome {
            get {
                return dentnome;
            }
            set {
                dentnome = value;
            }
        }
        private string dentmorada;
        public string entmorada {
            get {
                return dentmorada;
            }
            set {
                dentmorada = value;
            }
        }
        private string dentlocalidade;
        public string entlocalidade {
            get {
                return dentlocalidade;
            }
            set {
                dentlocalidade = value;
            }
        }
        private string dentcodpostal;
        public string entcodpostal {
            get {
                return dentcodpostal;
            }
            set {
                dentcodpostal = value;
            }
        }
        private string dprecoivaincl;
        public string precoivaincl {
            get {
                return dprecoivaincl;
            }
            set {
                dprecoivaincl = value;
            }
        }
        private string ddescantesiva;
        public string descantesiva {
            get {
                return ddescantesiva;
            }
            set {
                ddescantesiva = value;
            }
        }
        private string ddoctipo;
        public string doctipo {
            get {
                return ddoctipo;
            }
            set {
                ddoctipo = value;
            }
        }
        private string dstatus;
        public string status {
            get {
                return dstatus;
            }
            set {
                dstatus = value;
            }
        }

        private string dmotanulacao;
        public string motanulacao {
            get {
                return dmotanulacao;
            }
            set {
                dmotanulacao = value;
            }
        }
        private string dcodigoat;
        public string codigoat {
            get {
                return dcodigoat;
            }
            set {
                dcodigoat = value;
            }
        }

        /// <summary>
        /// Runs the four private initialisers, which only this constructor calls. There is no
        /// public way to reset the line, lot or size/colour entry except assigning their fields
        /// directly.
        /// </summary>
        public Documento() {
            inicializar();
            iniLinha();
            iniCorTam();
            iniLoteSerie();
        }
        /// <summary>
        /// Sets every member of tamcor: line number and quantities to "0", and the text members to
        /// "".
        /// </summary>
        private void iniCorTam() {

            tamcor.corartigo = "";
            tamcor.numlinha = "0";
            tamcor.qtdbonus = "0";
            tamcor.quantidade = "0";
            tamcor.refartigo = "";
            tamcor.tamartigo = "";
        }
        /// <summary>
        /// Sets every member of lote: the date, lot and serial texts to "", and line number and
        /// quantities to "0".
        /// </summary>
        private void iniLoteSerie() {
            lote.data_fabrico = "";
            lote.data_validade = "";
            lote.lote = "";
            lote.num_serie = "";

            lote.numlinha = "0";
            lote.qtdbonus = "0";
            lote.quantidade = "0";
            lote.refartigo = "";

        }

        /// <summary>
        /// Sets each of the 22 members of linha: prices, discounts, quantities and totals to "0",
        /// and codes and descriptions to "".
        /// </summary>
        private void iniLinha() {
            linha.codiva = "";
            linha.descfinanc = "0";
            linha.desconto1 = "0";
            linha.desconto2 = "0";
            linha.descriart = "";
            linha.docorigem = "";
            linha.iva = "";
            linha.motiseniva = "";
            linha.numdocorigem = "";
            linha.numlinha = "0";
            linha.observacoes = "";
            linha.preco = "0";
            linha.precouniliq = "0";
            linha.qtdbonus = "0";
            linha.quantidade = "0";
            linha.refartigo = "";

            linha.serieorigem = "";
            linha.tipodocorigem = "";
            linha.totaldesc = "0";
            linha.totaliva = "0";
            linha.totalliq = "0";
            linha.unidade = "";
        }
        /// <summary>
        /// Sets every header property, so none is null after construction. Amount and discount
        /// fields start as "0", and most text fields start as "".
        /// </summary>
        private void inicializar() {
            // Only the client postcode starts with this zero pattern. The delivery postcode
            // entcodpostal starts as an empty string.
            clicodpostal = "0000-000";
            cliente = "";
            clilocalidade = "";
            climorada = "";
            clinif = "";
            clinome = "";
            codigoat = "";
            datacarga = "";
            datadescarga = "";
            datadoc = "";
            dataentrega = "";
            descantesiva = "0";
            desccliente = "0";
            descpagamento = "0";
            doc_original = "";
            doctipo = "";
            entcodpostal = "";
            entlocalidade = "";
            entmorada = "";
            entnome = "";
            hash = "";
            // hashcontrol starts as "0" while hash starts empty, so the two fields do not share
            // the same empty value.
            hashcontrol = "0";
            localcarga = "";
            localdescarga = "";
            matricula = "";
            modificado = "";
            modoexp = "";
            modopagamento = "";
            morada = "";
            motanulacao = "";
            numdoc = "";
            precoivaincl = "0";
            serie = "";
            // A new document starts with status "N", and motanulacao starts as an empty string.
            status = "N";
            tipodoc = "";
            total = "0";
            totaldesc = "0";
            totaliliq = "0";
            totaliva = "0";
            totalliq = "0";
            vendedor = "";

        }
    }
    /// <summary>
    /// Has no access modifier, so it is internal to this assembly. It gathers one order's customer,
    /// delivery and total fields from name/value pairs passed to setValor.
    /// </summary>
    class DocumentoOc {
        /// <summary>
        /// These four fields hold first and last names until the matching company field arrives.
        /// inicializar does not clear them, so they keep the previous order's values until set
        /// again.
        /// </summary>
        private string tmpfirstname;
        private string tmplastname;
        private string tmpfirstnameEnt;
        private string tmplastnameEnt;

        private string dtipodoc;
        public string tipodoc {
            get {
                return dtipodoc;
            }
            set {
                dtipodoc = value;
            }
        }
        private string dserie;
        public string serie {
            get {
                return dserie;
            }
            set {
                dserie = value;
            }
        }
        private string dnumdoc;
        public string numdoc {
            get {
                return dnumdoc;
            }
            set {
                dnumdoc = value;
            }
        }
        private string dcliente;
        public string cliente {
            get {
                return dcliente;
            }
            set {
                dcliente = value;
            }
        }
        private string demail;
        public string email {
            get {
                return demail;
            }
            set {
                demail = value;
            }
        }
        private string ddatadoc;
        public string datadoc {
            get {
                return ddatadoc;
            }
            set {
                ddatadoc = value;
            }
        }
        private string dnome;
        public string nome {
            get {
                return dnome;
            }
            set {
                dnome = value;
            }
        }
        private string dnif;
        public string nif {
            get {
                return dnif;
            }
            set {
                dnif = value;
            }
        }
        private string dmorada;
        public string morada {
            get {
                return dmorada;
            }
            set {
                dmorada = value;
            }
        }
        private string dmorada2;
        public string morada2 {
            get {
                return dmorada2;
            }
            set {
                dmorada2 = value;
            }
        }
        private string dlocalidade;
        public string localidade {
            get {
                return dlocalidade;
            }
            set {
                dlocalidade = value;
            }
        }
        private string dcodpostal;
        public string codpostal {
            get {
                return dcodpostal;
            }
            set {
                dcodpostal = value;
            }
        }
        private string dvendedor;
        public string vendedor {
            get {
                return dvendedor;
            }
            set {
                dvendedor = value;
            }
        }
        private string dobs;
        public string obs {
            get {
                return dobs;
            }
            set {
                dobs = value;
            }
        }
        private string dentregamone;
        public string entregamone {
            get {
                return dentregamone;
            }
            set {
                dentregamone = value;
            }
        }
        private string dentregamor;
        public string entregamor {
            get {
                return dentregamor;
            }
            set {
                dentregamor = value;
            }
        }
        private string dentregamor2;
        public string entregamor2 {
            get {
                return dentregamor2;
            }
            set {
                dentregamor2 = value;
            }
        }
        private string dentregaloc;
        public string entregaloc {
            get {
                return dentregaloc;
            }
            set {
                dentregaloc = value;
            }
        }
        private string dentregacp;
        public string entregacp {
            get {
                return dentregacp;
            }
            set {
                dentregacp = value;
            }
        }
        private string dtotaliliq;
        public string totaliliq {
            get {
                return dtotaliliq;
            }
            set {
                dtotaliliq = value;
            }
        }
        private string dtotaliva;
        public string totaliva {
            get {
                return dtotaliva;
            }
            set {
                dtotaliva = value;
            }
        }
        private string dtotal;
        public string total {
            get {
                return dtotal;
            }
            set {
                dtotal = value;
            }
        }
        /// <summary>
        /// totaltrans is stored in ddlVPor and is filled from the "Transporte" field.
        /// </summary>
        private string ddlVPor;
        public string totaltrans {
            get {
                return ddlVPor;
            }
            set {
                ddlVPor = value;
            }
        }
        private string dpayment_method;
        public string payment_method {
            get {
                return dpayment_method;
            }
            set {
                dpayment_method = value;
            }
        }
        private string dshipping_method;
        public string shipping_method {
            get {
                return dshipping_method;
            }
            set {
                dshipping_method = value;
            }
        }
        private string dcomment;
        public string comment {
            get {
                return dcomment;
            }
            set {
                dcomment = value;
            }
        }
        /// <summary>
        /// Runs inicializar, so every public property starts non-null, with both postcodes set to
        /// "0000-000" and the amounts set to "0".
        /// </summary>
        public DocumentoOc() {
            inicializar();
        }
        /// <summary>
        /// Returns the text found between double quotes in the field: the piece after the third
        /// quote, which in the "a:" form follows the field label. For example k"A"B"C" gives "C".
        /// With too few quotes it returns "". vValor must not be null, because Split is called on
        /// it directly.
        /// </summary>
        private string analisaNif(string vValor) {
            string tst = "";
            string[] valores = vValor.Split('"');
            if (vValor.StartsWith("a:", StringComparison.Ordinal)) {
                if (valores.Length > 3) {
                    tst = valores[3];
                }
            }
                else {
                    if (valores.Length > 3) {
                        tst = valores[3];
                    }
                }
            return tst;
        }
        /// <summary>
        /// Routes one named field into the matching property. Names are matched case-sensitively,
        /// and unknown names are silently ignored. Calls must follow the order the cases depend on:
        /// order_id first, first and last names before their company field, and payment_method
        /// before shipping_method and comment.
        /// </summary>
        public void setValor(String vCampo, String vValor) {
            switch (vCampo) {
                // Starting a new order wipes every property, so any field given before order_id
                // for the same order is lost.
                case "order_id":
                    inicializar();
                    numdoc = vValor;
                    break;
                case "date_added":
                    datadoc = vValor;
                    break;
                case "customer_id":
                    cliente = vValor;
                    break;
                case "email":
                    email = vValor;
                    break;
                case "payment_firstname":
                    tmpfirstname = vValor;
                    break;
                case "payment_lastname":
                    tmplastname = vValor;
                    break;
                // With an empty or null company, the name is built from the stored parts. For
                // example, first "A" and last "B" give "A B". If the parts were never set, the
                // result is a single space.
                case "payment_company":
                    if (String.IsNullOrEmpty(vValor)) {
                        nome = tmpfirstname + " " + tmplastname;
                    } else {
                        nome = vValor;
                    }
                    break;
                // Both this case and payment_custom_field write nif, so whichever of the two
                // arrives last wins.
                case "payment_tax_id":
                    nif = vValor;
                    break;
                // Takes the quoted piece out of the serialized custom field. A null value would
                // throw inside analisaNif.
                case "payment_custom_field":
                    nif = analisaNif(vValor);
                    break;
                case "payment_address_1":
                    morada = vValor;
                    break;
                case "payment_address_2":
                    morada2 = vValor;
                    break;
                case "payment_city":
                    localidade = vValor;
                    break;
                case "payment_postcode":
                    codpostal = vValor;
                    break;
                case "payment_method":
                    // obs is overwritten here rather than appended. For example, payment X, then
                    // shipping Y, then comment Z give "Mét. Pag:X Forma entrega:Y Notas:Z".
                    obs = "Mét. Pag:" + vValor;
                    payment_method = vValor;
                    break;
                case "shipping_firstname":
                    tmpfirstnameEnt = vValor;
                    break;
                case "shipping_lastname":
                    tmplastnameEnt = vValor;
                    break;
                case "shipping_company":
                    if (String.IsNullOrEmpty(vValor)) {
                        entregamone = tmpfirstnameEnt + " " + tmplastnameEnt;
                    } else {
                        entregamone = vValor;
                    }
                    break;
                case "shipping_address_1":
                    entregamor = vValor;
                    break;
                case "shipping_address_2":
                    entregamor2 = vValor;
                    break;
                case "shipping_city":
                    entregaloc = vValor;
                    break;
                case "shipping_postcode":
                    entregacp = vValor;
                    break;
                case "shipping_method":
                    // Appends to whatever obs holds. If payment_method has not arrived yet, the
                    // text starts with " Forma entrega:".
                    obs = obs + " Forma entrega:" + vValor;
                    shipping_method = vValor;
                    break;
                case "comment":
                    // Only the note appended to obs depends on a non-empty value. The comment
                    // property below is assigned in every case, even with null or empty input.
                    if (!String.IsNullOrEmpty(vValor)) 
                    obs = obs + " Notas:" + vValor;
                    comment = vValor;
                    break;
                // The totals are stored exactly as received, with no parsing or culture
                // conversion.
                case "total":
                    total = vValor;
                    break;
                case "Transporte":
                    totaltrans = vValor;
                    break;
                case "ValIVA":
                    totaliva = vValor;
                    break;
                case "ValIliquido":
                    totaliliq = vValor;
                    break;
                }
        }
        /// <summary>
        /// Resets every public property but leaves the four temporary name fields untouched. Both
        /// postcodes start as "0000-000", and the amounts start as "0".
        /// </summary>
        private void inicializar() {
            numdoc = "";
            cliente = "";
            email = "";
            datadoc = "";
            nome = "";
            nif = "";
            morada = "";
            morada2 = "";
            localidade = "";
            codpostal = "0000-000";
            obs = "";
            entregamone = "";
            entregamor = "";
            entregamor2 = "";
            entregaloc = "";
            entregacp = "0000-000";
            totaliliq = "0";
            totaliva = "0";
            total = "0";
            totaltrans = "0";
            payment_method = "";
            shipping_method = "";
            comment = "";
        }
    }
}
