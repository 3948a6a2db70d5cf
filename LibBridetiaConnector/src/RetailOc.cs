/*
 * Turns exported XML files of customers and orders into a text batch of pipe-delimited records and
 * hands that batch to an ERP interface folder. The constructor opens an OLE DB connection, which
 * is used only for customer lookups. Callers then set default codes through setValorDef, pass each
 * input file to LerFicheiro, and finish with one call to Terminar. Each reader walks the XML and
 * fills a document object element by element. When a trigger element appears, the reader builds
 * one record framed by the characters with codes 2 and 3 and appends it through Escrever, which
 * creates the batch file on its first call. Any failing step sets the shared Erro flag, and
 * Terminar copies the batch only while Erro is still false.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Data;
using System.Xml.Linq;
using System.Text;
using System.Threading;

namespace LibBridetiaConnector
{
    /// <summary>
    /// Calls must come in the order constructor, setValorDef, LerFicheiro, Terminar. The readers
    /// copy the defaults into records as they build them, and Terminar closes both the batch writer
    /// and the connection that the lookups use.
    /// </summary>
    class RetailOc
    {

        private string Processo;
        /// <summary>
        /// When true, LerFicheiro and CopiaFileInterface write extra trace lines to the log.
        /// </summary>
        private bool Depurar;
        private bool Erro_;
        /// <summary>
        /// Holds 1 while AdoBdSage is open and 0 otherwise. ligarBd and FecharBd test it so the
        /// connection is not opened twice or closed when it was never opened.
        /// </summary>
        private byte mAberto = 0;
        private OleDbConnection AdoBdSage;
        /// <summary>
        /// Each reader overwrites this with the key of the last item it handled: a customer code,
        /// an order number or a line id. It stays empty when nothing was handled.
        /// </summary>
        public string ackID;
        private LogFile clsLog;
        private StreamWriter vfile;
        /// <summary>
        /// Set by CriarFich. Escrever reads it to decide whether the batch file must be created,
        /// and FecharFich reads it to skip closing when no record was ever written.
        /// </summary>
        private bool vAberto;
        /// <summary>
        /// This and the Rtl fields below hold default codes filled by setValorDef. They are copied
        /// as text into the records, and any field that was never set stays null and adds nothing
        /// to the record.
        /// </summary>
        private string RtlPriceLineID_;
        private string RtlZoneID_;
        private string RtlPaymentID_;
        private string RtlSalesmanID_;
        private string RtlCarrierID_;
        private string RtlCustomerLevel_;
        private string RtlCustomerPOS_;
        private string RtlTransDocument_;
        private string RtlTransSerial_;
        private string RtlUnloadPlaceID_;
        /// <summary>
        /// When true, ReadXmlEncomendas takes salesman, payment and carrier codes from the matched
        /// customer's row instead of the defaults.
        /// </summary>
        private bool DefFichaCli_;
        /// <summary>
        /// Full path of the batch file. It stays empty until the first record is written, and
        /// CopiaFileInterface treats an empty path as nothing to copy.
        /// </summary>
        private string CaminhoFich_;

        /// <summary>
        /// Sticky failure flag. Readers, file steps and LerFicheiro set it to true, and only the
        /// constructor resets it. Lookup and connection failures are logged without setting it.
        /// </summary>
        public bool Erro
        {
            get { return Erro_; }
            set { Erro_ = value; }
        }
        public string RtlPriceLineID
        {
            get { return RtlPriceLineID_; }
            set { RtlPriceLineID_ = value; }
        }
        public string RtlZoneID
        {
            get { return RtlZoneID_; }
            set { RtlZoneID_ = value; }
        }
        public string RtlPaymentID
        {
            get { return RtlPaymentID_; }
            set { RtlPaymentID_ = value; }
        }
        public string RtlSalesmanID
        {
            get { return RtlSalesmanID_; }
            set { RtlSalesmanID_ = value; }
        }
        public string RtlCarrierID
        {
            get { return RtlCarrierID_; }
            set { RtlCarrierID_ = value; }
        }
        public string RtlCustomerLevel
        {
            get { return RtlCustomerLevel_; }
            set { RtlCustomerLevel_ = value; }
        }
        public string RtlCustomerPOS
        {
            get { return RtlCustomerPOS_; }
            set { RtlCustomerPOS_ = value; }
        }
        public string RtlTransDocument
        {
            get { return RtlTransDocument_; }
            set { RtlTransDocument_ = value; }
        }
        public string RtlTransSerial
        {
            get { return RtlTransSerial_; }
            set { RtlTransSerial_ = value; }
        }
        public string RtlUnloadPlaceID
        {
            get { return RtlUnloadPlaceID_; }
            set { RtlUnloadPlaceID_ = value; }
        }
        public bool DefFichaCli
        {
            get { return DefFichaCli_; }
            set { DefFichaCli_ = value; }
        }
        public string CaminhoFich
        {
            get { return CaminhoFich_; }
            set { CaminhoFich_ = value; }
        }


        /// <summary>
        /// The log is created before ligarBd runs because a failed connection is reported only
        /// through the log. The result of ligarBd is not kept, so a failed connection shows up
        /// later as lookups that log an exception and report no match.
        /// </summary>
        public RetailOc(bool vManual, string vProcesso, bool vDepurar, string vOperId)
        {
            Depurar = vDepurar;
            vAberto = false;
            CaminhoFich = "";
            Processo = vProcesso;
            Erro = false;
            ackID = "";
            clsLog = new LogFile("Log", vManual, true, "ERPLog");
            clsLog.Perfil = Config.Perfil;
            clsLog.OperId = vOperId;
            clsLog.Processo = vProcesso;
            ligarBd();
        }

        /// <summary>
        /// Returns true only when the batch file closed cleanly, Erro is false and the copy
        /// succeeded or there was nothing to copy. A failure to close the connection is logged but
        /// does not change the result.
        /// </summary>
        public bool Terminar()
        {
            bool Resultado = true;
            // Flushing and closing come first so the file is complete before it can be copied.
            Resultado = FecharFich();
            if (!Resultado)
            {
                clsLog.Escrever("Result = false (FecharFich) :: Retail.Terminar");
            }

            // When any step has set Erro, the output file is closed but never copied, and the
            // database connection is closed. A partial batch never reaches the ERP.
            if (Erro)
            {
                FecharBd();
                clsLog.FecharFich();
                return false;
            }
            else if (!Resultado)
            {
                FecharBd();
                clsLog.FecharFich();
                return false;
            }

            // If no record was written, CaminhoFich is still empty, and CopiaFileInterface returns
            // true without touching the interface folder.
            Resultado = CopiaFileInterface(CaminhoFich, false);
            if (!Resultado)
            {
                clsLog.Escrever("Result = false (CopiaFileInterface) :: Retail.Terminar");
            }
            if (!FecharBd())
            {
                clsLog.Escrever("Result = false (FecharBd) :: Retail.Terminar");
            }
            clsLog.FecharFich();
            return Resultado;
        }

        /// <summary>
        /// The name is a fixed prefix, then the local time as yyyyMMdd-hhmmss with hh on a 12-hour
        /// clock, then Path.GetRandomFileName with its dot removed, which leaves eleven random
        /// characters, then .txt. The random part keeps two batches created in the same second
        /// apart.
        /// </summary>
        private string NomeFile()
        {
            string Resultado = "";
            Resultado = DateTime.Now.ToString("yyyyMMdd-hhmmss") + Path.GetRandomFileName();
            Resultado = Resultado.Replace(".", "");
            Resultado = Resultado + ".txt";
            return "MelmeNixOpenCart" + Resultado;
        }

        /// <summary>
        /// Creates the folder when it is missing. Returns true when the folder exists or was
        /// created, and on failure logs, sets Erro and returns false.
        /// </summary>
        private bool PastaExiste(string vPasta)
        {
            bool result;
            try
            {
                if (!Directory.Exists(vPasta))
                {
                    Directory.CreateDirectory(vPasta);
                }
                result = true;
            }
            catch (Exception ex)
            {
                clsLog.Escrever(ex.Message + "-" + ex.Source + " : " + ex.HResult.ToString() + " :: Retail.PastaExiste");
                Erro = true;
                result = false;
            }
            return result;
        }
      
        /// <summary>
        /// The batch goes to Config.PathLocal, then the profile folder, then ERPDados. The folder
        /// is created if needed before the file is opened.
        /// </summary>
        private bool CriarFich()
        {
            string caminho = Path.Combine(Config.PathLocal, Config.Perfil);
            caminho = Path.Combine(caminho, "ERPDados");
            if (!this.PastaExiste(caminho))
            {
                return false;
            }
            try
            {
                caminho = Path.Combine(caminho, this.NomeFile());
                // Opened in append mode with Encoding.Default, the same encoding Chr uses for the
                // framing characters. The framing bytes and the text therefore share one code
                // page.
                this.vfile = new StreamWriter(caminho, true, System.Text.Encoding.Default);
                this.vAberto = true;
                // CaminhoFich is set only after the writer opened, so a failed open leaves it
                // empty and Terminar has nothing to copy.
                this.CaminhoFich = caminho;
                return true;
            }
            catch (Exception ex)
            {
                this.clsLog.Escrever(ex.Message + "-" + ex.Source + " : " + ex.HResult.ToString() + " :: Retail.CriarFich");
                this.Erro = true;
            }
            return false;
        }
        /// <summary>
        /// Writes one record per line. The file is created on the first call, so a run that
        /// produces no records leaves no file behind.
        /// </summary>
        private bool Escrever(string vDados)
        {
            
            if (!vAberto)
            {
                if (!CriarFich()) return false;
            }
            try
            {
                vfile.WriteLine(vDados);
            }
            catch (System.Exception Ex)
            {
                clsLog.Escrever(Ex.Message + "-" + Ex.Source + " : " + Ex.HResult.ToString() + " :: Retail.Escrever");
                Erro = true;
                return false;
            }
            return true;
        }

        private bool FecharFich()
        {
            // Returns true when nothing was ever written, so Terminar does not treat an empty run
            // as a failure.
            if (!vAberto) return true;
            try
            {
                vfile.Flush();
                vfile.Close();
            }
            catch (System.Exception Ex)
            {
                clsLog.Escrever(Ex.Message + "-" + Ex.Source + " : " + Ex.HResult.ToString() + " :: Retail.FecharFich");
                Erro = true;
                return false;
            }
            return true;

        }


        /// <summary>
        /// Converts a code from 0 to 255 into a one-character string by decoding a single byte with
        /// Encoding.Default. Codes above 255 give an empty string. Here it is called only with 2
        /// and 3, which open and close every record.
        /// </summary>
        private static string Chr(int CharCode)
        {
            if (CharCode > 255)
                return "";

            return System.Text.Encoding.Default.GetString(new byte[] { (byte)CharCode });
        }

        /// <summary>
        /// Writes a CLIN record for each customer in the file that matches no existing customer.
        /// Returns false after logging and setting Erro when the load, parse or a write fails.
        /// </summary>
        private bool ReadXmlClie(string fileName)
        {
            bool Resultado = false;
            // Verificar se Cliente final está definido
            if (!string.IsNullOrEmpty(RtlCustomerPOS) && Config.ClienteFinal) return true;
            try
            {
                // One ClienteOc is reused for every record in the file. Each child of each
                // second-level element passes through setValor, and a record is emitted when its
                // status element is reached, so every field it uses must appear before status.
                ClienteOc Documento = new ClienteOc();
                XDocument xDoc = XDocument.Load(fileName);
                // Percorrer todos os grupos dos dados
                foreach (XElement rootNode in xDoc.Root.Elements())
                {
                    // Percorrer todos os elementos 
                    foreach (XElement groups in rootNode.Elements())
                    {
                        // A1G1_Nome ( headers )
                        Documento.setValor(groups.Name.ToString(), groups.Value);
                        if (groups.Name.ToString().Equals("status"))
                        {
                            // TaxID is "0" when nif is empty and "1" otherwise. It becomes "2"
                            // when nif starts with the digit 5, so a nif beginning with 5 gives
                            // "2" and one beginning with 2 gives "1".
                            string TaxID = "0";
                            if (!string.IsNullOrEmpty(Documento.nif))
                            {
                                TaxID = "1";
                                if (Documento.nif.Substring(0, 1).Equals("5"))
                                {
                                    TaxID = "2";
                                }
                            }
                            // Matching is tried in order by code, then nif, then email, and the
                            // first match stops the search. The record is written only when all
                            // three miss, so a customer found by any of the three is never added
                            // again.
                            if (!existeCliente(Documento.codigo))
                            {
                                bool Existe = false;
                                Existe = existeClienteNif(Documento.nif);
                                if (!Existe) Existe = existeClienteMail(Documento.email);
                                if (!Existe)
                                {
                                    // The default price line, zone, payment, salesman, carrier and
                                    // level codes are placed between the customer's own fields.
                                    // The constant 1 comes just before TaxID, and postcode and
                                    // locality share one field separated by a space.
                                    string Infos = Chr(2) + "A|CLIN|" + Documento.codigo + "|" + Documento.nome + "|" + Documento.morada + "|" + Documento.morada2 + "|"
                                + Documento.codpostal + " " + Documento.localidade + "|" + Documento.nif + "|" + Documento.telefone + "|" + RtlPriceLineID + "|"
                                + Documento.telemovel + "|" + Documento.fax + "|" + RtlZoneID + "|" + RtlPaymentID + "|" + Documento.email + "|" + RtlSalesmanID + "|"
                                + RtlCarrierID + "|" + RtlCustomerLevel + "|1|" + TaxID + Chr(3);
                                    Resultado = Escrever(Infos);
                                    if (!Resultado)
                                    {
                                        clsLog.Escrever("Result = false (Retail.Escrever) :: Retail.ReadXmlClie");
                                        Erro = true;
                                        return false;
                                    }
                                    ackID = Documento.codigo;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception Ex)
            {
                clsLog.Escrever(Ex.Message + "-" + Ex.Source + " : " + Ex.HResult.ToString() + " :: Retail.ReadXmlClie");
                Erro = true;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Writes one NEC order header for each order in the file. An order ends at its
        /// currency_code element, so every header field must come before that element. Returns
        /// false after logging and setting Erro on any failure.
        /// </summary>
        private bool ReadXmlEnc(string fileName)
        {
            bool Resultado = false;
            try
            {
                DocumentoOc Documento = new DocumentoOc();
                XDocument xDoc = XDocument.Load(fileName);
                // Percorrer todos os grupos dos dados
                foreach (XElement rootNode in xDoc.Root.Elements())
                {
                    // Percorrer todos os elementos 
                    foreach (XElement groups in rootNode.Elements())
                    {
                        // A1G1_Nome ( headers )
                        Documento.setValor(groups.Name.ToString(), groups.Value);
                        if (groups.Name.ToString().Equals("currency_code"))
                        {
                            // Informações do cabeçalho do documento
                            string DataDoc = "";
                            if (!string.IsNullOrEmpty(Documento.datadoc))
                            {
                                // Only the first ten characters of the date are kept. A value
                                // shorter than ten characters throws, and the whole file fails
                                // with Erro set.
                                DataDoc = Documento.datadoc.Substring(0, 10);
                            }
                            decimal Valor = 0;
                            // Dots become commas so that the parse works under a culture whose
                            // decimal separator is a comma. For example, "12.345" becomes
                            // "12,345", is parsed as 12.345, is rounded away from zero to 12.35
                            // and is written back as "12.35". If the parse fails, the original
                            // text is kept unchanged.
                            bool Ok = Decimal.TryParse(Documento.total.Replace(".", ","), out Valor);
                            if (Ok)
                            {
                                Valor = Math.Round(Valor, 2, MidpointRounding.AwayFromZero);
                                Documento.total = Valor.ToString();
                                Documento.total = Documento.total.Replace(",", ".");
                            }
                            // verificar se cliente existe / novo
                            bool Existe = false;
                            // When the code from the XML is unknown, a customer found by nif or,
                            // failing that, by email replaces it with the ERP's CustomerID. If
                            // neither matches, the order keeps the code from the XML.
                            Existe = existeCliente(Documento.cliente);
                            if (!Existe)
                            {
                                string vCliente = "";
                                Existe = existeClienteNif(Documento.nif, out vCliente);
                                if (Existe)
                                {
                                    Documento.cliente = vCliente;
                                }
                                else
                                {
                                    Existe = existeClienteMail(Documento.email, out vCliente);
                                    if (Existe) Documento.cliente = vCliente;
                                }
                            }
                            // When a final-consumer code is configured, Config.ClienteFinal is on
                            // and no match was found, the order is assigned to that code. This
                            // mirrors ReadXmlClie, which writes no customers in the same setup.
                            if (!string.IsNullOrEmpty(RtlCustomerPOS) && Config.ClienteFinal && !Existe)
                             {
                                Documento.cliente = RtlCustomerPOS;
                            }
                            //Cabeçalho da encomenda
                            string Infos = Chr(2) + "A|NEC|" + RtlTransDocument + "|" + RtlTransSerial + "|" + Documento.numdoc + "|" + DataDoc + "|" + Documento.cliente + "|"
                            + RtlCarrierID + "|" + Documento.nome + "|" + Documento.morada + "|" + Documento.morada2 + "|" + Documento.codpostal + " " + Documento.localidade + "|"
                            + RtlSalesmanID + "|" + Documento.totaliliq + "|" + Documento.totaliva + "|" + Documento.total + "|" + RtlPaymentID + "|" + Documento.obs + "|"
                            + Documento.entregamone + "|" + Documento.entregamor + "|" + Documento.entregamor2 + "|" + Documento.entregacp + " " + Documento.entregaloc + "|"
                            + Documento.nif + "|" + RtlUnloadPlaceID + "|" + Documento.totaltrans + Chr(3);
                            Resultado = Escrever(Infos);
                            if (!Resultado)
                            {
                                clsLog.Escrever("Result = false (Retail.Escrever) :: Retail.ReadXmlEnc");
                                Erro = true;
                                return false;
                            }
                            ackID = Documento.numdoc;
                        }
                    }
                }
            }
            catch (System.Exception Ex)
            {
                clsLog.Escrever(Ex.Message + "-" + Ex.Source + " : " + Ex.HResult.ToString() + " :: Retail.ReadXmlEnc");
                Erro = true;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes one NEL line record per order line. A line ends at its reward element, so every
        /// line field must come before that element. ackID ends up holding the id of the last line
        /// written.
        /// </summary>
        private bool ReadXmlLn(string fileName)
        {
            bool Resultado = false;
            try
            {
                DocumentoOcLn Documento = new DocumentoOcLn();
                XDocument xDoc = XDocument.Load(fileName);
                // Percorrer todos os grupos dos dados
                foreach (XElement rootNode in xDoc.Root.Elements())
                {
                    // Percorrer todos os elementos 
                    foreach (XElement groups in rootNode.Elements())
                    {
                        // A1G1_Nome ( headers )
                        Documento.setValor(groups.Name.ToString(), groups.Value);
                        if (groups.Name.ToString().Equals("reward"))
                        {
                            //Construir linha da encomenda 
                            string Infos = Chr(2) + "A|NEL|" + RtlTransDocument + "|" + RtlTransSerial + "|" + Documento.numdoc + "|" + Documento.codigoart + "|" +
                                Documento.quantidade + "|" + Documento.preco + "|" + Documento.descricao + "|" + Documento.total + "|" + Documento.cor + "|" + Documento.tamanho +
                                Chr(3);
                            Resultado = Escrever(Infos);
                            if (!Resultado)
                            {
                                clsLog.Escrever("Result = false (Retail.Escrever) :: Retail.ReadXmlLn");
                                Erro = true;
                                return false;
                            }
                            ackID = Documento.Idlinha;
                        }
                    }
                }
            }
            catch (System.Exception Ex)
            {
                clsLog.Escrever(Ex.Message + "-" + Ex.Source + " : " + Ex.HResult.ToString() + " :: Retail.ReadXmlLn");
                Erro = true;
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Reads a file in which each order holds both its header fields and nested product groups.
        /// The header and the line records are written in a single pass over four levels: order,
        /// field or product, product field, and option field.
        /// </summary>
        private bool ReadXmlEncomendas(string fileName)
        {
            bool Resultado = false;
            bool vCabinsert = false;
            bool Novo = false;
            try
            {
                DocumentoOcc Documento = new DocumentoOcc();
                XDocument xDoc = XDocument.Load(fileName);
                foreach (XElement rootNode in xDoc.Root.Elements())
                {
                    foreach (XElement groups in rootNode.Elements())
                    {
                        Documento.setValor(groups.Name.ToString(), groups.Value);
                        if (groups.Name.ToString().Equals("currency_code")){
                            // Cleared at the start of each header and set again only after the
                            // header is written. Products are therefore emitted only once their
                            // order's header is in the batch.
                            vCabinsert = false;
                            // Informações do cabeçalho do documento
                            string DataDoc = "";
                            if (!string.IsNullOrEmpty(Documento.datadoc))
                            {
                                DataDoc = Documento.datadoc.Substring(0, 10);
                            }
                            decimal Valor = 0;
                            bool Ok = Decimal.TryParse(Documento.total.Replace(".", ","), out Valor);
                            if (Ok)
                            {
                                Valor = Math.Round(Valor, 2, MidpointRounding.AwayFromZero);
                                Documento.total = Valor.ToString();
                                Documento.total = Documento.total.Replace(",", ".");
                            }
                            // verificar se cliente existe / novo
                            bool Existe = false;
                            Existe = existeCliente(Documento.cliente);
                            if (!Existe)
                            {
                                string vCliente = "";
                                Existe = existeClienteNif(Documento.nif, out vCliente);
                                if (Existe)
                                {
                                    Documento.cliente = vCliente;
                                }
                                else
                                {
                                    Existe = existeClienteMail(Documento.email, out vCliente);
                                    if (Existe) Documento.cliente = vCliente;
                                }
                            }
                            if (!string.IsNullOrEmpty(RtlCustomerPOS) && Config.ClienteFinal && !Existe)
                            {
                                Documento.cliente = RtlCustomerPOS;
                            }
                            // Defaults are copied into locals so that a customer's own codes can
                            // override them for this order only.
                            string vCarrierID = RtlCarrierID;
                            string vSalesmanID = RtlSalesmanID;
                            string vPaymentID = RtlPaymentID;
                            if (DefFichaCli)
                            {
                                // dadosCliente already returns the defaults when it fails.
                                // Resetting them here still keeps the header on defaults whenever
                                // the customer's row is not found.
                                if (!dadosCliente(Documento.cliente, out vSalesmanID,  out vPaymentID,out vCarrierID))
                                {
                                    vCarrierID = RtlCarrierID;
                                    vSalesmanID = RtlSalesmanID;
                                    vPaymentID = RtlPaymentID;
                                }
                            }
                            //Cabeçalho da encomenda
                            string Infos = Chr(2) + "A|NEC|" + RtlTransDocument + "|" + RtlTransSerial + "|" + Documento.numdoc + "|" + DataDoc + "|" + Documento.cliente + "|"
                            + vCarrierID + "|" + Documento.nome + "|" + Documento.morada + "|" + Documento.morada2 + "|" + Documento.codpostal + " " + Documento.localidade + "|"
                            + vSalesmanID + "|" + Documento.totaliliq + "|" + Documento.totaliva + "|" + Documento.total + "|" + vPaymentID + "|" + Documento.obs + "|"
                            + Documento.entregamone + "|" + Documento.entregamor + "|" + Documento.entregamor2 + "|" + Documento.entregacp + " " + Documento.entregaloc + "|"
                            + Documento.nif + "|" + RtlUnloadPlaceID + "|" + Documento.totaltrans + Chr(3);
                            Resultado = Escrever(Infos);
                            if (!Resultado)
                            {
                                clsLog.Escrever("Result = false (Retail.Escrever) :: Retail.ReadXmlEncomendas");
                                Erro = true;
                                return false;
                            }
                            vCabinsert = true;
                        }
                        //Cabeçalho produtos
                        foreach (XElement groups2 in groups.Elements())
                        {
                            // A1G1_Nome ( headers produtos)
                            Documento.setValorLn(groups2.Name.ToString(), groups2.Value);
                            // Novo marks a product line as pending once its reward element is read
                            // under a written header.
                            if (groups2.Name.ToString().Equals("reward") && vCabinsert)
                            {
                                Novo = true;
                            }
                            // Option elements sit one level deeper. Each one is stored through
                            // setValorLnOpc, and every type element folds the current option into
                            // the colour and size data.
                            foreach (XElement groups3 in groups2.Elements())
                            {
                                // tags dos tamanhos e cores
                                Documento.setValorLnOpc(groups3.Name.ToString(), groups3.Value);
                                if (groups3.Name.ToString().Equals("type") && vCabinsert)
                                {
                                    Documento.setValorCorTam();
                                }
                            }
                            // The first product element after reward that finds more than one
                            // colour or size value assigned writes the line with those ids.
                            // Clearing Novo then stops the same product from being written twice.
                            if (Novo && !groups2.Name.ToString().Equals("reward") && ( Documento.cortam.Atribuido>1 ))
                            {
                                // Primeira linha do produto com tamanho
                                string Infos = Chr(2) + "A|NEL|" + RtlTransDocument + "|" + RtlTransSerial + "|" + Documento.numdoc + "|" + Documento.linha.codigoart + "|" +
                                   Documento.linha.quantidade + "|" + Documento.linha.preco + "|" + Documento.linha.descricao + "|" + Documento.total + "|" + Documento.cortam.IdCorValor + "|" + 
                                   Documento.cortam.IdTamValor + Chr(3);
                                Resultado = Escrever(Infos);
                                if (!Resultado)
                                {
                                    clsLog.Escrever("Result = false (Retail.Escrever) :: Retail.ReadXmlEncomendas");
                                    Erro = true;
                                    return false;
                                }
                                Novo = false;
                            }
                        }
                        // If the group ends with the line still pending, no colour and size pair
                        // was found. The line is then written with 0 for both.
                        if (Novo) 
                        {
                            //Linha da encomenda em caso de tamanho vazio
                            string Infos = Chr(2) + "A|NEL|" + RtlTransDocument + "|" + RtlTransSerial + "|" + Documento.numdoc + "|" + Documento.linha.codigoart + "|" +
                                Documento.linha.quantidade + "|" + Documento.linha.preco + "|" + Documento.linha.descricao + "|" + Documento.total + "|0|0" +
                                Chr(3);
                            Resultado = Escrever(Infos);
                            if (!Resultado)
                            {
                                clsLog.Escrever("Result = false (Retail.Escrever) :: Retail.ReadXmlEncomendas");
                                Erro = true;
                                return false;
                            }
                            Novo = false;
                        }
                    }
                }
                // Set once after the whole file, to the number of the last order read, whether or
                // not any record was written.
                ackID = Documento.numdoc;
            }
            catch (System.Exception Ex)
            {
                clsLog.Escrever(Ex.Message + "-" + Ex.Source + " : " + Ex.HResult.ToString() + " :: Retail.ReadXmlEncomendas");
                Erro = true;
                return false;
            }
            return true;
        }






        /// <summary>
        /// Chooses a reader from the last three characters of the path and the class name. Returns
        /// false when the class is unknown or the reader fails, and sets Erro when an exception
        /// reaches this method.
        /// </summary>
        public bool LerFicheiro(string vFile, string vClasse)
        {
            bool Resultado = false;
            try
            {
                // Lowercasing lets "orders.XML" match as well. A path shorter than three
                // characters throws, and the exception handler below sets Erro.
                string Formato = vFile.Substring(vFile.Length - 3);
                Formato = Formato.ToLower();
                if (Formato.Equals("xml"))
                {
                    if (Depurar)
                    {
                        clsLog.Escrever("Classe: " + vClasse + " Formato XML " + vFile + " :: Retail.LerFicheiro");
                    }
                    // A class name that matches no case leaves Resultado false, so the file is
                    // reported as failed.
                    switch (vClasse) 
                    {
                        case "EncCab":
                            Resultado = ReadXmlEnc(vFile);
                            break;
                        case "EncLinhas":
                            Resultado = ReadXmlLn(vFile);
                            break;
                        case "clientesNovos":
                            // ler cliente novo
                            Resultado = ReadXmlClie(vFile);
                            if (!Resultado)
                            {
                                clsLog.Escrever("Result: false (ReadXmlClie) :: Retail.LerFicheiro");
                            }
                            break;
                        case "Encomenda":
                            // ler encomenda Bridetia ERP
                            Resultado = ReadXmlEncomendas(vFile);
                            break;
                    }
                    if (!Resultado)
                    {
                        clsLog.Escrever("Result = false (ReadXml) :: Retail.LerFicheiro");
                        return false;
                    }
                }
                else
                {
                    if (Depurar)
                    {
                        // Files that are not XML are only logged, and only when Depurar is on.
                        // They produce no records and still return true.
                        clsLog.Escrever("Classe: " + vClasse + " Formato JSON " + vFile + " :: Retail.LerFicheiro");
                    }
                }
            }
            catch(System.Exception Ex)
            {
                clsLog.Escrever(Ex.Message + "-" + Ex.Source + " : " + Ex.HResult.ToString() + " :: Retail.LerFicheiro");
                Erro = true;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Copies the batch to the interface folder under a fixed name. Returns true when the copy
        /// succeeds or vFile is empty.
        /// </summary>
        public bool CopiaFileInterface( string vFile, bool vFechaLog )
        {
            bool Result = false;
            string ficApi;
            int tentativas;
            try
            {
                if (!string.IsNullOrEmpty(vFile))
                {
                    // ficheiro de ligação à Universa API
                    ficApi = Path.Combine(Config.ErpApi, "MelmeNixOpenCart.txt");
                    tentativas = 0;
                    // Polls once a second while an earlier file is still present. tentativas
                    // reaches 121 before the check above 120 breaks the loop, so the wait lasts
                    // about 121 seconds at most.
                    while (File.Exists(ficApi))
                    {
                        Thread.Sleep(1000);
                        tentativas++;
                        if (tentativas > 120)
                        {
                            break;
                        }
                    }
                    if (!File.Exists(ficApi))
                    {
                        // File.Copy is called without overwrite. If a file appears between the
                        // check and the copy, the copy throws and the method returns false through
                        // the handler below.
                        File.Copy(vFile, ficApi);
                        if (Depurar)
                        {
                            clsLog.Escrever("Copia Origem: " + vFile + " Destino: " + ficApi + " :: Retail.CopiaFileInterface");
                        }
                        Result = true;
                    }
                    else
                    {
                        clsLog.Escrever("Ficheiro não copiado para pasta de interface. Origem: " + vFile + " Destino: " + ficApi + " :: Retail.CopiaFileInterface");
                    }
                }
                else
                {
                    Result = true;
                }
                // When vFechaLog is true, the log is closed here. Terminar passes false because it
                // closes the log itself.
                if(vFechaLog) clsLog.FecharFich();
             }
            catch (System.Exception Ex)
            {
                clsLog.Escrever(Ex.Message + "-" + Ex.Source + " : " + Ex.HResult.ToString() + " :: Retail.CopiaFileInterface");
                // Failures here are logged and returned but do not set Erro.
                return false;
            }
            return Result;
        }

        /// <summary>
        /// Keys are matched exactly and case-sensitively, and unknown keys are ignored. DefFichaCli
        /// becomes true only for the exact value "S", so "s" or "Sim" turn it off.
        /// </summary>
        public void setValorDef( string vCampo, string vValor)
        {
            switch(vCampo)
            {
                case "CarrierID":
                    RtlCarrierID = vValor;
                    break;
                case "CustomerLevel":
                    RtlCustomerLevel = vValor;
                    break;
                case "CustomerRTL":
                    RtlCustomerPOS = vValor;
                    break;
                case "PaymentID":
                    RtlPaymentID = vValor;
                    break;
                case "PriceLineID":
                    RtlPriceLineID = vValor;
                    break;
                case "SalesmanID":
                    RtlSalesmanID = vValor;
                    break;
                case "ZoneID":
                    RtlZoneID = vValor;
                    break;
                case "RtlTransDocument":
                    RtlTransDocument = vValor;
                    break;
                case "RtlTransSerial":
                    RtlTransSerial = vValor;
                    break;
                case "RtlUnloadPlaceID":
                    RtlUnloadPlaceID = vValor;
                    break;
                case "DefFichaCli":
                    DefFichaCli = vValor.Equals("S") ? true: false;
                    break;

            }
        }


        //Ligação à base de dados 
        private bool ligarBd()
        {
            bool Resultado = false;
            // Returns at once when a connection is already open, so repeated calls do not open a
            // second connection.
            if (mAberto == 1) return true;
            AdoBdSage = new OleDbConnection();
          
            // TipoBD 2 selects the Jet provider with Servidor as the database file path. Any other
            // value selects SQL Server through SQLOLEDB, with NomeEmpresa as the catalog.
            if (Config.TipoBD == 2)
            {
                // An empty Chave leaves the password out of the connection string entirely.
                if (Config.Chave == "")
                    AdoBdSage.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + Config.Servidor;
                else
                    AdoBdSage.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Jet OLEDB:Database Password=" + Config.Chave + ";" + "Data Source=" + Config.Servidor;
            }
            else
            {
                if (Config.Chave == "")
                    AdoBdSage.ConnectionString = "Provider=SQLOLEDB.1;Persist Security Info=False;User ID=" + Config.Utilizador + ";" +
                    "Initial Catalog=" + Config.NomeEmpresa + ";Data Source=" + Config.Servidor;
                else
                    AdoBdSage.ConnectionString = "Provider=SQLOLEDB.1;Persist Security Info=False;User ID=" + Config.Utilizador + ";Password=" + Config.Chave + ";" +
                    "Initial Catalog=" + Config.NomeEmpresa + ";Data Source=" + Config.Servidor;
            }

            try
            {
                // mAberto is set only after Open succeeds. A failed open is logged and leaves the
                // flag at 0, so FecharBd later treats the connection as never opened.
                AdoBdSage.Open();
                mAberto = 1;
                Resultado = true;
            }
            catch (System.Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + " :: Retail.ligarBd");
            }
            return Resultado;
        }
        private bool FecharBd()
        {
            bool Resultado = false;
            // Returns true when the connection was never open. Only a failed Close returns false,
            // and that failure is logged.
            if (mAberto == 1)
            {
                try
                {
                    AdoBdSage.Close();
                    mAberto = 0;
                    Resultado = true;
                }
                catch (System.Exception e)
                {
                    clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + " :: Retail.FecharBd");
                }
            }
            else
            {
                Resultado = true;
            }
            return Resultado;
        }

        /// <summary>
        /// The question mark is a positional OLE DB parameter, so the parameter name is only a
        /// label. ExecuteScalar returns null when no row matches, which gives false. An empty value
        /// returns false without running a query, and a query error is logged and also gives false.
        /// </summary>
        public bool existeCliente(string valor)
        {
            bool existe = false;
            if (string.IsNullOrEmpty(valor)) return false;
            string cSQL = "SELECT 1 FROM Customer WHERE (CustomerID = ?)";
            OleDbCommand Consulta;

            try
            {
                Consulta = new OleDbCommand(cSQL, AdoBdSage);
                Consulta.CommandType = CommandType.Text;
                Consulta.Parameters.AddWithValue("@valor", valor);
                object vCampo = Consulta.ExecuteScalar();
                if (vCampo != null)
                {
                    existe = true;
                }
                Consulta.Dispose();
                vCampo = null;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + "(" + cSQL + ") :: Retail.existeCliente");
            }
            return existe;
        }
        /// <summary>
        /// Same as existeCliente, but it matches on FederalTaxID and only reports whether any
        /// customer has that value.
        /// </summary>
        public bool existeClienteNif(string valor)
        {
            bool existe = false;
            if (string.IsNullOrEmpty(valor)) return false;
            string cSQL = "SELECT 1 FROM Customer WHERE (FederalTaxID  = ?)";
            OleDbCommand Consulta;

            try
            {
                Consulta = new OleDbCommand(cSQL, AdoBdSage);
                Consulta.CommandType = CommandType.Text;
                Consulta.Parameters.AddWithValue("@valor", valor);
                object vCampo = Consulta.ExecuteScalar();
                if (vCampo != null)
                {
                    existe = true;
                }
                Consulta.Dispose();
                vCampo = null;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + "(" + cSQL + ") :: Retail.existeClienteNif");
            }
            return existe;
        }

        /// <summary>
        /// On a match, vCliente receives the CustomerID from the first row returned. vCliente stays
        /// empty on every false result, including an empty nif and query errors.
        /// </summary>
        public bool existeClienteNif(string vNif, out string vCliente)
        {
            bool existe = false;
            vCliente = "";
            if (string.IsNullOrEmpty(vNif)) return false;
            string cSQL = "SELECT CustomerID FROM Customer WHERE (FederalTaxID = ?)";
            OleDbCommand Consulta;

            try
            {
                Consulta = new OleDbCommand(cSQL, AdoBdSage);
                Consulta.CommandType = CommandType.Text;
                Consulta.Parameters.AddWithValue("@nif", vNif);
                object vCampo = Consulta.ExecuteScalar();
                if (vCampo != null)
                {
                    vCliente = vCampo.ToString();
                    existe = true;
                }
                Consulta.Dispose();
                vCampo = null;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + "(" + cSQL + ") :: Retail.existeClienteNif OUT");
            }
            return existe;
        }

        /// <summary>
        /// Same as existeCliente, but it matches on EmailAddress.
        /// </summary>
        public bool existeClienteMail(string valor)
        {
            bool existe = false;
            if (string.IsNullOrEmpty(valor)) return false;
            string cSQL = "SELECT 1 FROM Customer WHERE (EmailAddress = ?)";
            OleDbCommand Consulta;

            try
            {
                Consulta = new OleDbCommand(cSQL, AdoBdSage);
                Consulta.CommandType = CommandType.Text;
                Consulta.Parameters.AddWithValue("@valor", valor);
                object vCampo = Consulta.ExecuteScalar();
                if (vCampo != null)
                {
                    existe = true;
                }
                Consulta.Dispose();
                vCampo = null;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + "(" + cSQL + ") :: Retail.existeClienteMail");
            }
            return existe;
        }

        /// <summary>
        /// Same as the nif variant, but it matches on EmailAddress and returns the CustomerID of
        /// the first row found.
        /// </summary>
        public bool existeClienteMail(string vMail, out string vCliente)
        {
            bool existe = false;
            vCliente = "";
            if (string.IsNullOrEmpty(vMail)) return false;
            string cSQL = "SELECT CustomerID FROM Customer WHERE (EmailAddress = ?)";
            OleDbCommand Consulta;

            try
            {
                Consulta = new OleDbCommand(cSQL, AdoBdSage);
                Consulta.CommandType = CommandType.Text;
                Consulta.Parameters.AddWithValue("@mail", vMail);
                object vCampo = Consulta.ExecuteScalar();
                if (vCampo != null)
                {
                    vCliente = vCampo.ToString();
                    existe = true;
                }
                Consulta.Dispose();
                vCampo = null;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + "(" + cSQL + ") :: Retail.existeClienteMail OUT");
            }
            return existe;
        }


        /// <summary>
        /// The out values start as the defaults, so every false result hands the defaults back to
        /// the caller. A NULL column becomes an empty string through DBNull.ToString, and the
        /// method still returns true.
        /// </summary>
        public bool dadosCliente(string vCodigoCli, out string vSalesmanID, out string vPaymentID, out string vCarrierID)
        {
            bool existe = false;
            vSalesmanID = RtlSalesmanID;
            vPaymentID = RtlPaymentID;
            vCarrierID = RtlCarrierID;
            if (string.IsNullOrEmpty(vCodigoCli)) return false;
            string cSQL = "SELECT SalesmanID, PaymentID, CarrierID FROM Customer WHERE (CustomerID  = ?)";
            OleDbCommand Consulta;
            OleDbDataReader rs;

            try
            {
                Consulta = new OleDbCommand(cSQL, AdoBdSage);
                Consulta.CommandType = CommandType.Text;
                Consulta.Parameters.AddWithValue("@cliente", vCodigoCli);
                rs = Consulta.ExecuteReader();
                // Only the first row is read. CustomerID is matched exactly, so at most one
                // customer's codes are used.
                if (rs.HasRows)
                {
                    rs.Read();
                    vSalesmanID = rs.GetValue(0).ToString();
                    vPaymentID = rs.GetValue(1).ToString();
                    vCarrierID = rs.GetValue(2).ToString();
                    existe = true;
                }
                rs.Close();
                rs.Dispose();
                Consulta.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + "(" + cSQL + ") :: Retail.dadosCliente");
            }
            return existe;
        }
    }
}
