/*
 * Connects to the ERP database over OLE DB, runs a query, serialises its rows to XML or JSON and
 * sends them to the shop's web service, saving each reply in a file under the local profile
 * folder. ligarBd must run first, since it creates the log and the connection that ExecConsulta,
 * ContarNumRegistos and ultimoTimeStamp use; FecharBd closes both. ExecConsulta passes its
 * serialised text to enviaPedidoWs, which can also be called directly. Both read the public
 * properties (Query, Metodo, FormatEnvio, FormatResposta, UrlParam, SvComando) set beforehand.
 * Each method catches exceptions from its database or HTTP work, logs them and sets Erro instead
 * of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Data.OleDb;
using System.Xml.Serialization;

namespace LibBridetiaConnector
{
    /// <summary>
    /// Base do driver: lê a base de dados do ERP (OLE DB), serializa as linhas e envia-as ao
    /// WebService da loja; guarda cada resposta num ficheiro.
    /// </summary>
    public class BridetiaConsulta
    {
        /// <summary>
        /// Connection to the ERP database, created by ligarBd; ExecConsulta, ContarNumRegistos and
        /// ultimoTimeStamp all run their commands on it.
        /// </summary>
        private OleDbConnection AdoBdErp;
        /// <summary>
        /// 1 while AdoBdErp is open and 0 otherwise; ligarBd uses it to skip a second open, and
        /// FecharBd uses it to skip closing a connection that was never opened.
        /// </summary>
        private byte mAbertoErp = Convert.ToByte(0);
        private LogFile clsLog;

        public bool Depurar { get; set; }
        public bool Manual { get; set; }
        public bool MostraPedResp { get; set; }
        /// <summary>
        /// Only ever set to true in this class, by each caught failure, and nothing here clears it,
        /// so it tells whether any step has failed since the object was created.
        /// </summary>
        public bool Erro { get; set; }
        public string Processo { get; set; }
        public string Classe { get; set; }
        public string SvComando { get; set; }
        public string FormatEnvio { get; set; }
        public string FormatResposta { get; set; }
        public string Metodo { get; set; }
        public string Query { get; set; }
        public string UrlParam { get; set; }
        public string WsResposta { get; set; }
        /// <summary>
        /// HTTP status of the last reply, 0 when enviaPedidoWs got no reply.
        /// </summary>
        public int WsStatus { get; set; }

        /*!
         * <summary>
         *    Abre o Log da consulta
         * </summary>
         */
        public void inicializarLog(bool vManual, string vOperId)
        {
            clsLog = new LogFile("log", vManual, true);
            clsLog.Perfil = Config.Perfil;
            clsLog.OperId = vOperId;
            clsLog.Processo = Processo;
        }

        /*!
         * <summary>
         *    Abre o Log e a ligação à base de dados do ERP
         * </summary>
         * <returns>
         *    true se abrir sem erros, se der erro devolve false
         * </returns>
         */
        public bool ligarBd(bool vManual, string vOperId)
        {
            bool result = false;
            // A new LogFile is made on every call, so calling ligarBd again replaces the log even
            // when the connection is already open and the method returns at once.
            inicializarLog(vManual, vOperId);
            if (mAbertoErp == 1) return true;
            AdoBdErp = new OleDbConnection();

            // TipoBD 2 selects a Jet (Access) database file, with Servidor as its path; any other
            // value builds a SQL Server OLE DB string, with NomeEmpresa as the catalog.
            if (Config.TipoBD == 2)
            {
                // An empty Chave leaves the password out of the connection string; the SQL Server
                // branch below follows the same rule.
                if (Config.Chave == "")
                    AdoBdErp.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + Config.Servidor;
                else
                    AdoBdErp.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Jet OLEDB:Database Password=" + Config.Chave + ";" + "Data Source=" + Config.Servidor;
            }
            else
            {
                if (Config.Chave == "")
                    AdoBdErp.ConnectionString = "Provider=SQLOLEDB.1;Persist Security Info=False;User ID=" + Config.Utilizador + ";" +
                    "Initial Catalog=" + Config.NomeEmpresa + ";Data Source=" + Config.Servidor;
                else
                    AdoBdErp.ConnectionString = "Provider=SQLOLEDB.1;Persist Security Info=False;User ID=" + Config.Utilizador + ";Password=" + Config.Chave + ";" +
                    "Initial Catalog=" + Config.NomeEmpresa + ";Data Source=" + Config.Servidor;
            }

            try
            {
                AdoBdErp.Open();
                // Set only after Open succeeds, so a failed open leaves the flag at 0 and the next
                // ligarBd tries again.
                mAbertoErp = 1;
                result = true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConsulta.ligarBd");
                Erro = true;
            }
            return result;
        }

        /*!
         * <summary>
         *    Fecha a ligação à base de dados do ERP e o Log
         * </summary>
         */
        public bool FecharBd()
        {
            bool result = true;
            if (mAbertoErp == 1)
            {
                try
                {
                    AdoBdErp.Close();
                    mAbertoErp = 0;
                }
                catch (Exception e)
                {
                    clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConsulta.FecharBd");
                    Erro = true;
                    result = false;
                }
            }
            // The log is closed whenever it exists, even if the connection was never opened; the
            // result is false only when closing the connection threw.
            if (clsLog != null)
                clsLog.FecharFich();
            return result;
        }

        /*!
         * <summary>
         *    Executa a Query no ERP e envia as linhas ao WebService no formato FormatEnvio
         * </summary>
         */
        public bool ExecConsulta(int vNumPag, int vNumCons)
        {
            string dados = "";
            bool comDados = false;
            try
            {
                OleDbCommand comando = new OleDbCommand(Query, AdoBdErp);
                OleDbDataReader leitor = comando.ExecuteReader();
                // Any FormatEnvio other than "XML" is serialised as JSON.
                if (FormatEnvio == "XML")
                {
                    SerializableDataReader serXml = new SerializableDataReader();
                    serXml.SqlReader = leitor;
                    StringWriter sw = new StringWriter();
                    new XmlSerializer(typeof(SerializableDataReader)).Serialize(sw, serXml);
                    leitor.Close();
                    // A serializer error comes back in UltErro rather than as an exception, so it
                    // is logged here and nothing is sent.
                    if (serXml.UltErro != "")
                    {
                        clsLog.Escrever(serXml.UltErro + " :: BridetiaConsulta.ExecConsulta");
                        Erro = true;
                        return false;
                    }
                    dados = sw.ToString();
                    comDados = serXml.ComDados;
                }
                else
                {
                    DataWriteJson serJson = new DataWriteJson();
                    serJson.SqlReader = leitor;
                    dados = serJson.serializeJson();
                    if (serJson.UltErro != "")
                    {
                        clsLog.Escrever(serJson.UltErro + " :: BridetiaConsulta.ExecConsulta");
                        Erro = true;
                        return false;
                    }
                    comDados = serJson.ComDados;
                }
                comando.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConsulta.ExecConsulta");
                Erro = true;
                return false;
            }

            // With no rows nothing is sent and the call still counts as success: a query that
            // returns zero rows gives true, with WsStatus and WsResposta left as they were.
            if (!comDados)
                return true;
            return enviaPedidoWs(Metodo, dados, vNumPag, vNumCons);
        }

        /*!
         * <summary>
         *    Envia um pedido ao WebService e guarda a resposta em ficheiro (WsResposta)
         * </summary>
         * <returns>
         *    true se houve resposta e ficou guardada
         * </returns>
         */
        public bool enviaPedidoWs(string vMetodo, string vDados, int vNumPag, int vNumCons)
        {
            bool result = false;
            // Cleared first, so a request that gets no reply leaves WsStatus 0 and WsResposta
            // empty rather than the values of the previous call.
            WsStatus = 0;
            WsResposta = "";
            string verbo;
            // vMetodo "DELETE" always gives DELETE; otherwise a non-empty SvComando is used as it
            // stands (for example "PUT"); otherwise the verb is GET when there is no body and POST
            // when there is one.
            if (vMetodo == "DELETE")
                verbo = "DELETE";
            else if (!string.IsNullOrEmpty(SvComando))
                verbo = SvComando;
            else
                verbo = string.IsNullOrEmpty(vDados) ? "GET" : "POST";

            // For DELETE the path comes from the Metodo property, because vMetodo then carries
            // only the verb. For example, WebDominio "D/", vMetodo "produtos", UrlParam "ativo=1"
            // and vNumPag 3 give "D/produtos?key=" + WebServico + "&ativo=1&pagina=3"; a page of 0
            // adds no pagina.
            string url = Config.WebDominio + (vMetodo == "DELETE" ? Metodo : vMetodo) + "?key=" + Config.WebServico;
            if (!string.IsNullOrEmpty(UrlParam))
                url = url + "&" + UrlParam;
            if (vNumPag > 0)
                url = url + "&pagina=" + vNumPag;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = verbo;
                request.ContentType = FormatEnvio == "XML" ? "application/xml" : "application/json";
                request.Accept = FormatResposta == "XML" ? "application/xml" : "application/json";
                // WebTimeOut is in seconds, so 30 becomes 30000 ms; a value of 0 or less keeps the
                // default HttpWebRequest timeout.
                if (Config.WebTimeOut > 0)
                    request.Timeout = Config.WebTimeOut * 1000;
                // When WebSeguro is false, every server certificate is accepted for this request.
                if (!Config.WebSeguro)
                    request.ServerCertificateValidationCallback = (s, c, ch, p) => true;
                if (MostraPedResp)
                    clsLog.Escrever(verbo + " " + url + Environment.NewLine + vDados + " :: BridetiaConsulta.enviaPedidoWs");
                // The body is written only when there is data, so a GET sends none; the using
                // block closes the request stream before GetResponse is called.
                if (!string.IsNullOrEmpty(vDados))
                {
                    using (var writer = new StreamWriter(request.GetRequestStream()))
                    {
                        writer.Write(vDados);
                    }
                }

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException we)
                {
                    response = (HttpWebResponse)we.Response;
                    if (response == null) throw;
                }

                string resposta = new StreamReader(response.GetResponseStream()).ReadToEnd();
                WsStatus = (int)response.StatusCode;
                response.Close();
                if (MostraPedResp)
                    clsLog.Escrever(WsStatus + " " + resposta + " :: BridetiaConsulta.enviaPedidoWs");

                // Replies are saved in PathLocal/Perfil/WsRespostas; CreateDirectory does nothing
                // when the folder already exists.
                string pasta = Path.Combine(Config.PathLocal, Config.Perfil, "WsRespostas");
                Directory.CreateDirectory(pasta);
                // For example, Classe "Artigos" and page 2 give Artigos_<timestamp to the
                // millisecond>_2_<random>.json. The random part from GetRandomFileName, with its
                // dot removed, stops two replies in the same millisecond from overwriting each
                // other.
                string nome = Classe + "_" + DateTime.Now.ToString("yyyyMMdd-HHmmssfff") + "_" + vNumPag + "_" +
                    Path.GetRandomFileName().Replace(".", "") + (FormatResposta == "XML" ? ".xml" : ".json");
                WsResposta = Path.Combine(pasta, nome);
                File.WriteAllText(WsResposta, resposta);
                result = true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " (" + url + ") :: BridetiaConsulta.enviaPedidoWs");
                Erro = true;
            }
            return result;
        }

        /*!
         * <summary>
         *    Conta os registos da consulta (vQuery: FROM/WHERE/GROUP/HAVING)
         * </summary>
         */
        public long ContarNumRegistos(string vQuery, string vPagCont, bool vAgrupado)
        {
            long result = 0;
            string sql;
            // vQuery starts at FROM. With vAgrupado, "FROM Artigos GROUP BY Familia" and an empty
            // vPagCont give "SELECT COUNT(*) FROM (SELECT 1 AS PagCont FROM Artigos GROUP BY
            // Familia) AS tabcont", which counts groups rather than rows; without it, a non-empty
            // vPagCont replaces COUNT(*) as the selected expression.
            if (vAgrupado)
                sql = "SELECT COUNT(*) FROM (SELECT " + (string.IsNullOrEmpty(vPagCont) ? "1" : vPagCont) + " AS PagCont " + vQuery + ") AS tabcont";
            else
                sql = "SELECT " + (string.IsNullOrEmpty(vPagCont) ? "COUNT(*)" : vPagCont) + " " + vQuery;
            try
            {
                OleDbCommand comando = new OleDbCommand(sql, AdoBdErp);
                result = Convert.ToInt64(comando.ExecuteScalar());
                comando.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConsulta.ContarNumRegistos");
                Erro = true;
            }
            // A failure also returns 0, so only Erro tells it apart from an empty result.
            return result;
        }

        /*!
         * <summary>
         *    Maior valor do campo vCampo na consulta, "0" se não houver
         * </summary>
         */
        public string ultimoTimeStamp(string vQuery, string vCampo)
        {
            string result = "0";
            try
            {
                OleDbCommand comando = new OleDbCommand("SELECT MAX(" + vCampo + ") " + vQuery, AdoBdErp);
                object valor = comando.ExecuteScalar();
                // MAX over no rows or only NULLs gives DBNull, so the result stays "0"; any other
                // value comes back through ToString, so a date takes the current culture's format.
                if (valor != null && valor != DBNull.Value)
                    result = valor.ToString();
                comando.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConsulta.ultimoTimeStamp");
                Erro = true;
            }
            return result;
        }
    }
}
