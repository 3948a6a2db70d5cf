/*
 * Converts customer XML files into a local text data file and then hands that file to an interface
 * folder. LerFicheiro picks a reader by file extension and class name, and ReadXmlClie turns each
 * customer record into one pipe-delimited line. Escrever creates the data file on its first write,
 * under Config.PathLocal/Perfil/ERPDados. The shared fields vfile, vAberto, CaminhoFich and Erro
 * link these steps. Terminar must come last: it closes the file and, unless Erro was set, copies
 * it to Config.ErpApi under a fixed name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace LibBridetiaConnector
{
    public class Retail
    {
        private string Processo;
        private bool Depurar;
        /// <summary>
        /// Customer codes, in the order their lines were written; a code read twice is added twice.
        /// </summary>
        public List<string> ackClientes;
        private LogFile clsLog;
        private StreamWriter vfile;
        /// <summary>
        /// True once CriarFich has opened vfile; Escrever uses it to create the file on the first
        /// write only.
        /// </summary>
        private bool vAberto;
        /// <summary>
        /// Inside this class Erro is only ever set to true, so one failure anywhere makes Terminar
        /// skip the copy.
        /// </summary>
        private bool Erro_;
        public bool Erro
        {
            get { return Erro_; }
            set { Erro_ = value; }
        }
        private string RtlPriceLineID_;
        public string RtlPriceLineID
        {
            get { return RtlPriceLineID_; }
            set { RtlPriceLineID_ = value; }
        }
        private string RtlZoneID_;
        public string RtlZoneID
        {
            get { return RtlZoneID_; }
            set { RtlZoneID_ = value; }
        }
        private string RtlPaymentID_;
        public string RtlPaymentID
        {
            get { return RtlPaymentID_; }
            set { RtlPaymentID_ = value; }
        }
        private string RtlSalesmanID_;
        public string RtlSalesmanID
        {
            get { return RtlSalesmanID_; }
            set { RtlSalesmanID_ = value; }
        }
        private string RtlCarrierID_;
        public string RtlCarrierID
        {
            get { return RtlCarrierID_; }
            set { RtlCarrierID_ = value; }
        }
        private string RtlCustomerLevel_;
        public string RtlCustomerLevel
        {
            get { return RtlCustomerLevel_; }
            set { RtlCustomerLevel_ = value; }
        }
        private string CaminhoFich_;
        public string CaminhoFich
        {
            get { return CaminhoFich_; }
            set { CaminhoFich_ = value; }
        } 

        /// <summary>
        /// Sets Erro to false and CaminhoFich to empty, so Terminar before any write copies nothing
        /// and returns true unless FecharFich fails.
        /// </summary>
        public Retail(bool vManual, string vProcesso, bool vDepurar, string vOperId)
        {
            Depurar = vDepurar;
            vAberto = false;
            CaminhoFich = "";

            Processo = vProcesso;
            Erro = false;
            ackClientes = new List<string>();
            clsLog = new LogFile("Log", vManual, 
                true, // escrever tudo
                "ERPLog");
            clsLog.Perfil = Config.Perfil;
            clsLog.OperId = vOperId;
            clsLog.Processo = vProcesso;
        }

        /// <summary>
        /// If Erro is set or the close fails, the log is closed and false returned before any copy.
        /// Otherwise the copy runs with vFechaLog false and the log is closed here instead.
        /// </summary>
        public bool Terminar()
        {
            bool vBool = true;

            vBool = FecharFich();
            if (!vBool)
            {
                clsLog.Escrever("Result = false (FecharFich) :: Retail.Terminar");
            }
            if (Erro)
            {
                clsLog.FecharFich();
                return false;
            }
            else if (!vBool)
            {
                clsLog.FecharFich();
                return false;
            }
            vBool = CopiaFileInterface(CaminhoFich, false);
            if (!vBool)
            {
                clsLog.Escrever("Result = false (CopiaFileInterface) :: Retail.Terminar");
            }
            clsLog.FecharFich();

            return vBool;
        }
        /// <summary>
        /// Builds a unique name from the current time and a random file name, with every dot
        /// removed. The dot before the random extension goes too, so only ".txt" remains as an
        /// extension.
        /// </summary>
        private string NomeFile()
        {
            // Nome do ficheiro
            string vS = "";

            vS = DateTime.Now.ToString("yyyyMMdd-hhmmss") + Path.GetRandomFileName(); // time+rand
            vS = vS.Replace(".", "");
            vS += ".txt";
            return "ServiSCP_V_S" + vS;
        }

        /// <summary>
        /// Creates the folder when it is missing; an existing folder is left as it is.
        /// </summary>
        private bool PastaExiste(string vPasta)
        {
            try
            {
                if (!System.IO.Directory.Exists(vPasta))
                {
                    System.IO.Directory.CreateDirectory(vPasta);
                }
                return true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + " :: Retail.PastaExiste");
                Erro = true;
            }
            return false;
        }
        /// <summary>
        /// The target folder is created if needed before the file is opened; a failure there
        /// returns false without opening anything.
        /// </summary>
        private bool CriarFich()
        {
            string vSourcePath = Path.Combine(Config.PathLocal, Config.Perfil); 
                vSourcePath = Path.Combine(vSourcePath, "ERPDados");
            if( !PastaExiste(vSourcePath)) return false;

            try
            {
                vSourcePath = Path.Combine(vSourcePath, NomeFile());
                // Opens in append mode with the system default ANSI encoding, the same encoding
                // Chr uses for the framing bytes.
                vfile = new StreamWriter(vSourcePath, true, Encoding.Default);

                vAberto = true;
                CaminhoFich = vSourcePath;
                return true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + " :: Retail.CriarFich");
                Erro = true;
            }
            return false;
        }

        /// <summary>
        /// The first call creates the file, so no file exists unless at least one line is written.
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
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + " :: Retail.Escrever");
                Erro = true;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true when no file was ever opened. vAberto is not reset, and CaminhoFich keeps
        /// the path for the later copy.
        /// </summary>
        private bool FecharFich()
        {
            if (!vAberto) return true;
            try
            {
                vfile.Flush();
                vfile.Close();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + " :: Retail.FecharFich");
                Erro = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns a code from 0 to 255 into a one-character string through the default code page;
        /// codes above 255 give an empty string.
        /// </summary>
        private static string Chr(int CharCode)
        {
            if (CharCode > 255)
                return "";
            else
                return Encoding.Default.GetString(new[] { (byte)CharCode });
        }

        /// <summary>
        /// One Cliente is created before the loops and reused for every record under the root. Each
        /// child element sets a field by its element name.
        /// </summary>
        public bool ReadXmlClie(string fileName)
        {
            bool vBool = false;

            Cliente vClie;

            try
            {
                vClie = new Cliente();

                XDocument xdoc = XDocument.Load(fileName);

                foreach (XElement vNode in xdoc.Root.Elements())
                {
                    foreach (XElement child in vNode.Elements())
                    {
                        vClie.setValor(child.Name.ToString(), child.Value + "");

                        // A line is written when a record's "exportado" element is reached, so it
                        // holds only fields set before that element in document order.
                        if (child.Name.ToString().Equals("exportado"))
                        {
                            // Empty fields take the defaults set through setValorDef. The defaults
                            // are stored on the reused Cliente itself.
                            if (string.IsNullOrEmpty(vClie.precoc)) vClie.precoc = RtlPriceLineID;
                            if (string.IsNullOrEmpty(vClie.zona)) vClie.zona = RtlZoneID;
                            if (string.IsNullOrEmpty(vClie.condpag)) vClie.condpag = RtlPaymentID;
                            if (string.IsNullOrEmpty(vClie.vendedor)) vClie.vendedor = RtlSalesmanID;
                            if (string.IsNullOrEmpty(vClie.modoexp)) vClie.modoexp = RtlCarrierID;
                            if (string.IsNullOrEmpty(vClie.tipo)) vClie.tipo = RtlCustomerLevel;

                            // Tax flag: "0" with no NIF, "1" with a NIF, "2" when the NIF starts
                            // with "5". For example, "512345678" gives "2" and "212345678" gives
                            // "1".
                            string stributavel = "0";
                            if (!string.IsNullOrEmpty(vClie.nif))
                            {
                                stributavel = "1";
                                if (vClie.nif.Substring(0, 1).Equals("5"))
                                {
                                    stributavel = "2"; // empresa
                                }
                            }

                            // The record type "A|CLIN|" is followed by nineteen customer fields, a
                            // fixed "1" and the tax flag. The line is framed by the characters
                            // with codes 2 and 3.
                            string vEscrever = Chr(2) + "A|CLIN|" + vClie.codigo + "|" +
                                vClie.nome + "|" +
                                vClie.morada + "|" +
                                vClie.localidade + "|" +
                                vClie.codpostal + "|" +
                                vClie.nif + "|" +
                                vClie.plafond + "|" +
                                vClie.telefone + "|" +
                                vClie.precoc + "|" +
                                vClie.telemovel + "|" +
                                vClie.fax + "|" +
                                vClie.zona + "|" +
                                vClie.condpag + "|" +
                                vClie.email + "|" +
                                vClie.desconto + "|" +
                                vClie.url + "|" +
                                vClie.vendedor + "|" +
                                vClie.modoexp + "|" +
                                vClie.tipo + "|" +
                                "1|" +
                                stributavel +
                                Chr(3);

                            // A failed write stops the whole file at once; records already written
                            // stay in the data file and in ackClientes.
                            vBool = Escrever(vEscrever);

                            if (!vBool)
                            {
                                clsLog.Escrever("Result = false (Retail.Escrever) :: Retail.ReadXmlClie");
                                Erro = true;
                                return false;
                            }
                            // The code is added only after its line was written.
                            ackClientes.Add(vClie.codigo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + " :: Retail.ReadXmlClie");
                Erro = true;
                return false;
            }
            return true;
        }


        /// <summary>
        /// The last three characters of the path, lowercased, choose the format, so "a.XML" counts
        /// as XML. A path shorter than three characters throws in Substring and lands in the catch
        /// with Erro set.
        /// </summary>
        public bool LerFicheiro(string vFile, string vClasse)
        {
            bool vBool = false;

            try
            {
                string vFileSufix = vFile.Substring(vFile.Length - 3);
                vFileSufix = vFileSufix.ToLower();

                if (vFileSufix.Equals("xml"))
                {
                    if (Depurar)
                        clsLog.Escrever("Classe: " + vClasse + " Formato XML " + vFile + " :: Retail.LerFicheiro");

                    // Only "clientesNovos" has a reader. Any other class leaves vBool false and
                    // returns false without setting Erro.
                    switch (vClasse)
                    {
                        case "clientesNovos":
                            vBool = ReadXmlClie(vFile);
                            if (!vBool)
                            {
                                clsLog.Escrever("Result: false (ReadXmlClie) :: Retail.LerFicheiro");
                            }
                            break;
                    }

                    if (!vBool)
                    {
                        clsLog.Escrever("Result = false (ReadXml) :: Retail.LerFicheiro");
                        return false;
                    }
                }
                else
                {
                    // Anything not ending in "xml" is only logged, when debugging is on, and is
                    // treated as success without being read.
                    if (Depurar)
                        clsLog.Escrever("Classe: " + vClasse + " Formato JSON " + vFile + " :: Retail.LerFicheiro");
                }
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + " :: Retail.LerFicheiro");
                Erro = true;
                return false;
            }
            return true;
        }
        /// <summary>
        /// An empty path, as when nothing was written, counts as success without a copy. vFechaLog
        /// closes the log only when no exception occurs.
        /// </summary>
        public bool CopiaFileInterface(string vFile, bool vFechaLog)
        {
            bool vBool = false;
            try
            {
                if (!string.IsNullOrEmpty(vFile))
                {
                    // nome ficheiro na interface (tem que ter nome diferente) 
                    string vFileQuamero = Path.Combine(Config.ErpApi, "ServiSCP_V_S.txt");

                    int tentativas = 0;
                    // Polls once a second while the destination exists and gives up after the
                    // 121st wait, so it blocks for about two minutes at most.
                    while (File.Exists(vFileQuamero))
                    {
                        System.Threading.Thread.Sleep(1000);
                        tentativas++;
                        if (tentativas > 20 * 6)
                        {
                            break;
                        }
                    }
                    // If the file is still there after the waits, nothing is copied and false is
                    // returned with only a log entry. File.Copy does not overwrite, so a file
                    // appearing after this check throws into the catch.
                    if (!File.Exists(vFileQuamero))
                    {
                        File.Copy(vFile, vFileQuamero);
                        if (Depurar)
                        {
                            clsLog.Escrever("Copia Origem: " + vFile + " Destino: " + vFileQuamero + " :: Retail.CopiaFileInterface");
                        }
                        vBool = true;
                    }
                    else
                    {
                        clsLog.Escrever("Ficheiro não copiado para pasta de interface. Origem: " + vFile + " Destino: " + vFileQuamero + " :: Retail.CopiaFileInterface");
                    }
                }
                else
                {
                  vBool = true;
                }

                if (vFechaLog) clsLog.FecharFich();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult.ToString() + " :: Retail.CopiaFileInterface");
                // This failure path leaves Erro unchanged.
                return false;
            }
            return vBool; 
        }

       

        /// <summary>
        /// The keys are matched case-sensitively; an unknown key is ignored without a log entry.
        /// Set these before reading, since ReadXmlClie reads them while it fills records.
        /// </summary>
        public void setValorDef(string vCampo, string vValor)
        {
            switch(vCampo)
            {
                case "CarrierID": RtlCarrierID = vValor; return;
                case "CustomerLevel": RtlCustomerLevel = vValor; return;
                case "PaymentID": RtlPaymentID = vValor; return;
                case "PriceLineID": RtlPriceLineID = vValor; return;
                case "SalesmanID": RtlSalesmanID = vValor; return;
                case "ZoneID": RtlZoneID = vValor; return;
            }
        }
    }
}
