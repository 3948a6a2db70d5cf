/*
 * Checks a locally stored licence and reports it to a remote licensing service. LicencaOk connects
 * to SQL Server using the Config settings, reads the first row of dbo.TabLicenca into the static
 * fields, and rebuilds a checksum string from those values and the application version. ChaveApi
 * is published only when that checksum equals the stored key. CheckLic then posts Codigo, ChaveApi
 * and the shop settings as JSON and leaves the outcome code in errlicws. All state is static and
 * shared, so LicencaOk is expected to run before CheckLic, and concurrent callers share the same
 * fields.
 */
using ZaldaLin;
using System;
using System.Net;
using System.Data.SqlClient;

namespace LibBridetiaConnector
{
    public static class Licenca
    {
        /// <summary>
        /// Licence key as stored in the table; LicencaOk compares the rebuilt checksum against it.
        /// </summary>
        static string Chave;
        static string Mail;
        static string ChaveAp;
        /// <summary>
        /// Connection opened by ligarBd and closed by FecharBd; it is replaced on every read.
        /// </summary>
        static SqlConnection AdoBdApp;
        /// <summary>
        /// Stays empty unless the last LicencaOk succeeded, so callers can read it as the outcome
        /// of the check.
        /// </summary>
        static string chaveApi;
        static string codigo;
        static string empresa;
        /// <summary>
        /// Outcome of the last web call: the HTTP error code taken from the exception text, the
        /// integer in the response body, or a negative local code (-105, -110, -111).
        /// </summary>
        static int errLicWs;
        static string parceiroNif;
        static string parceiroNome;
        static string parceiroMail;
        static string parceiroTel;

        public static string ChaveApi { get => chaveApi; set => chaveApi = value; }
        public static string Codigo { get => codigo; set => codigo = value; }
        public static string Empresa { get => empresa; set => empresa = value; }
        public static int errlicws { get => errLicWs; set => errLicWs = value; }
        public static string ParceiroNif { get => parceiroNif; set => parceiroNif = value; }
        public static string ParceiroNome { get => parceiroNome; set => parceiroNome = value; }
        public static string ParceiroMail { get => parceiroMail; set => parceiroMail = value; }
        public static string ParceiroTel { get => parceiroTel; set => parceiroTel = value; }

        /// <summary>
        /// Builds the connection string from Config and adds a Password part only when ChaveSQL is
        /// not empty. Returns false instead of throwing when the server can't be opened.
        /// </summary>
        private static bool ligarBd()
        {
            bool result = false;
            AdoBdApp = new SqlConnection();
            if (Config.ChaveSQL == "")
            {
                //-- ligar sem pass
                AdoBdApp.ConnectionString = "Data Source=" + Config.ServidorSQL + ";"
                    + "Initial Catalog=" + Config.NomeBdSQL + ";"
                    + "Persist Security Info=False;"
                    + "User ID=" + Config.UtilizadorSQL + ";";
            }
            else
            {
                //-- ligar com pass
                AdoBdApp.ConnectionString = "Data Source=" + Config.ServidorSQL + ";"
                    + "Initial Catalog=" + Config.NomeBdSQL + ";"
                    + "Persist Security Info=False;"
                    + "User ID=" + Config.UtilizadorSQL + ";"
                    + "Password=" + Config.ChaveSQL;
            }
            try
            {
                AdoBdApp.Open();
                result = true;
            }
            catch (Exception)
            {
            }
            return result;
        }

        private static bool FecharBd()
        {
            bool result = false;
            try
            {
                AdoBdApp.Close();
                result = true;
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Loads only the first row that the query returns. When the table is empty, the fields
        /// keep their earlier values and Codigo may still be set from a previous call.
        /// </summary>
        private static bool LerLicenca()
        {
            bool result = false;
            string sql;
            result = ligarBd();
            if (!result) return false;
            sql = "SELECT Codigo, Empresa, Mail, ChaveApi, Chave, NifP, EmpresaP, MailP, Contacto  FROM dbo.TabLicenca";
            try
            {
                SqlCommand Comando = new SqlCommand(sql, AdoBdApp);
                SqlDataReader DR = Comando.ExecuteReader();
                if (DR.HasRows)
                {
                    DR.Read();
                    Codigo = DR.GetValue(0).ToString();
                    Empresa = DR.GetValue(1).ToString();
                    Mail = DR.GetValue(2).ToString();
                    ChaveAp = DR.GetValue(3).ToString();
                    Chave = DR.GetValue(4).ToString();
                    ParceiroNif = DR.GetValue(5).ToString();
                    ParceiroNome = DR.GetValue(6).ToString();
                    ParceiroMail = DR.GetValue(7).ToString();
                    ParceiroTel = DR.GetValue(8).ToString();
                    result = true;
                }
                DR.Close();
                Comando.Dispose();
                result = FecharBd();
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Returns true only when the rebuilt checksum string equals Chave. Mail, Empresa, ChaveAp
        /// and ParceiroNif must be non-empty, Codigo must have at least two characters, and Codigo
        /// and ParceiroNif must contain only digits. Otherwise Substring or Convert.ToInt32 throws
        /// out of this method, because nothing here catches it.
        /// </summary>
        public static bool LicencaOk()
        {
            bool result = false;
            int crc3 = 0;
            long crc4 = 0;
            string crc1 = "";
            string crc2 = "";
            string crcv = "";
            long crcp = 0;
            // Both outputs are reset first, so a failed check never leaves the key from an earlier
            // success.
            errlicws = 0;
            ChaveApi = "";
            result = LerLicenca();
            if (!result) return false;
            if (string.IsNullOrEmpty(Codigo)) return false;
            // result held the database outcome until now; from here on it means that the checksum
            // matched.
            result = false;
            string vcrc1 = Aplicacao.Version.ToString();
            vcrc1 = vcrc1.Substring(0, 5);
            vcrc1 = vcrc1.Replace(".", "");
            string vEmp = Codigo.ToUpper();
            string vNome = Empresa.ToUpper();
            string vMail = Mail;
            // crc2 is built from the first and last characters and the combined lengths of the
            // licence fields. The upper-case copies are used for the code and company name, and
            // the raw values for mail, NIF and API key.
            crc2 = Codigo.Substring(0, 2);
            crc2 = crc2 + Codigo.Substring(Codigo.Length - 2);
            crc2 = crc2 + ((vEmp.Length + vNome.Length + Codigo.Length + ChaveAp.Length).ToString());
            crc2 = crc2 + vEmp.Substring(0, 1);
            crc2 = crc2 + Mail.Substring(0, 1);
            crc2 = crc2 + vNome.Substring(0, 1);
            crc2 = crc2 + Mail.Substring(Mail.Length - 1);
            crc2 = crc2 + vEmp.Substring(vEmp.Length - 1);
            crc2 = crc2 + vNome.Substring(vNome.Length - 1);
            crc2 = crc2 + ParceiroNif.Substring(0, 1);
            crc2 = crc2 + ParceiroNif.Substring(ParceiroNif.Length - 1);
            crc2 = crc2 + ChaveAp.Substring(0, 1);
            crc2 = crc2 + ChaveAp.Substring(ChaveAp.Length - 1);
            crc2 = crc2 + ((vEmp.Length + vNome.Length + Codigo.Length + 2).ToString());
            int ctr = vcrc1.Length-1;
            string letra="";
            // Sums the version digits. For "123" the sum is 6, which is even, so crc3 becomes
            // 6*4*6 = 144. An odd sum would use 5 instead of 4.
            for (int i = ctr; i >= 0; i--)
            {
                letra=vcrc1.Substring(i, 1);
                crc3 = crc3 + Convert.ToInt32(letra);
            }
            if ((crc3 % 2) == 0)
            {
                crc3 = (crc3 * 4) * crc3;
            }
            else
            {
                crc3 = (crc3 * 5) * crc3;
            }
            ctr = vEmp.Length-1;
            letra="";
            // Adds every character code of the code plus crc3 to crc4. The parity step parses the
            // character as a digit, adding 3 for an even digit and 4 for an odd one.
            for (int i = ctr; i >= 0; i--)
            {
                letra = vEmp.Substring(i, 1);
                int L = letra[0];
                crc4 = crc4 + L + crc3;
                if ((Convert.ToInt32(letra)) % 2 == 0)
                {
                    crcp = crcp + 3;
                }
                else
                {
                    crcp = crcp + 4;
                }
            }
            ctr = ParceiroNif.Length-1;
            letra="";
            for (int i = ctr; i >= 0; i--)
            {
                letra = ParceiroNif.Substring(i, 1);
                int L = letra[0];
                crc4 = crc4 + L + crc3;
                if ((Convert.ToInt32(letra)) % 2 == 0)
                {
                    crcp = crcp + 3;
                }
                else
                {
                    crcp = crcp + 4;
                }
            }
            // Both mail loops take parity from the character code rather than a digit value, so
            // any text is accepted here.
            ctr = vMail.Length-1;
            letra="";
            for (int i = ctr; i >= 0; i--)
            {
                letra = vMail.Substring(i, 1);
                int L = letra[0];
                crc4 = crc4 + L + crc3;
                if ((L % 2) == 0)
                {
                    crcp = crcp + 1;
                }
                else
                {
                    crcp = crcp + 3;
                }
            }
            ctr = ParceiroMail.Length-1;
            letra="";
            for (int i = ctr; i >= 0; i--)
            {
                letra = ParceiroMail.Substring(i, 1);
                int L = letra[0];
                crc4 = crc4 + L + crc3;
                if ((L % 2) == 0)
                {
                    crcp = crcp + 2;
                }
                else
                {
                    crcp = crcp + 4;
                }
            }
            // The two name loops add only to crc4 and leave the parity counter crcp unchanged.
            ctr = vNome.Length-1;
            letra="";
            for (int i = ctr; i >= 0; i--)
            {
                letra = vNome.Substring(i, 1);
                int L = letra[0];
                crc4 = crc4 + L + crc3;
            }
            ctr = ParceiroNome.Length-1;
            letra="";
            for (int i = ctr; i >= 0; i--)
            {
                letra = ParceiroNome.Substring(i, 1);
                int L = letra[0];
                crc4 = crc4 + L + crc3;
            }
            long chvd = 0;
            ctr = ChaveAp.Length-1;
            letra="";
            // Each key character adds its code plus its 1-based position. For "AB": 'B' gives 66+2
            // = 68 and 'A' gives 65+1 = 66, so chvd is 134.
            for (int i = ctr; i >= 0; i--)
            {
                letra = ChaveAp.Substring(i, 1);
                int c = letra[0] + i+1;
                chvd = chvd + c;
            }
            crc4 = crc4 + crcp;
            chvd = chvd + crcp;
            // The final string is crc4, then crc2, then crc1, then chvd, concatenated in that
            // order. Chave must match it exactly, including case.
            crcv = crc4.ToString() + crc2 + crc1+chvd.ToString();
            if (crcv.Equals(Chave))
            {
                ChaveApi = ChaveAp;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Returns true once a response body has been read. On an exception, errlicws gets the
        /// number found between the first "(" and ")" of the message, as in "(404) Not Found".
        /// </summary>
        private static bool enviaPedidoWs()
        {
            bool result = false;
            errlicws = 0;
            string url = "http://licensing.example/ws/lic/index.php/lic";
            try
            {
                url = url + "?key=" + "YOUR_LICENCE_SERVICE_KEY";
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Accept = "application/json";
                request.ContentType = "application/json";
                // Builds the JSON by hand from Codigo, ChaveApi and the Config shop values.
                // ChaveApi is empty unless LicencaOk succeeded beforehand.
                string dados = "{";
                dados = dados + " \"codigo\":\"" + Codigo + "\", ";
                dados = dados + "\"chaveapi\":\"" + ChaveApi + "\",";
                dados = dados + "\"lojaurl\":\"" + Config.WebDominio + "\",";
                dados = dados + "\"lojaapi\":\"" + Config.WebServico + "\"";
                dados = dados + "}";
                SetBody(request, dados);
                var response = (HttpWebResponse)request.GetResponse();
                result = IntrepretaResposta(response, "POST");
            }
            catch (Exception erro)
            {
                int ipos = erro.Message.IndexOf("(");
                if (ipos > 0)
                {
                    int epos = erro.Message.IndexOf(")");
                    if (epos > 0)
                    {
                        string cod = erro.Message.Substring(ipos + 1, epos - ipos - 1);
                        ipos = int.Parse(cod);
                        errlicws = ipos;
                    }
                }
                else
                {
                    // -110 marks an error whose message holds no parenthesised status, such as a
                    // DNS or connection failure.
                    errlicws = -110;
                }
                return false;
            }
            return result;
        }

        /// <summary>
        /// Writes nothing for an empty body. A stream failure only sets errlicws to -111 and does
        /// not stop the caller from sending the request.
        /// </summary>
        private static void SetBody(HttpWebRequest request, string requestBody)
        {
            try
            {
                if (requestBody.Length > 0)
                {
                    using (var streamWriter = request.GetRequestStream())
                    {
                        using (var writer = new System.IO.StreamWriter(streamWriter))
                        {
                            writer.Write(requestBody);
                        }
                    }
                }
            }
            catch (Exception)
            {
                errlicws = -111;
            }
        }

        /// <summary>
        /// errlicws first takes the HTTP status and is then overwritten by the integer in the body.
        /// A body that isn't a number leaves 0. -105 means the body couldn't be read.
        /// </summary>
        private static bool IntrepretaResposta(HttpWebResponse response, string vMetodo)
        {
            bool result = false;
            errlicws = (int)response.StatusCode;
            try
            {
                string responseValue;
                responseValue = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();
                int cod = 0;
                result = int.TryParse(responseValue, out cod);
                errlicws = cod;
                result = true;
            }
            catch (Exception)
            {
                errlicws = -105;
            }
            return result;
        }

        public static bool CheckLic()
        {
            return enviaPedidoWs();
        }
    }
}
