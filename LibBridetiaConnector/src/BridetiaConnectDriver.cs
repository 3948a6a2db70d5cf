/*
 * Coordinates synchronisation runs driven by a SQL Server configuration database that holds
 * classes, stored query fragments, request parameters and a TabLog table of requests and response
 * files. When no connection is open, each public entry point first calls inicializar and then
 * LerConfigBD, which open the log file and two connections, obtain a process ID and load the
 * target database's date and text formats. ExecExportacao and ExecImportacao walk the configured
 * classes, build SELECT text or request parameters, send each request and insert TabLog rows.
 * IntFichRespostas, IntFichDadosERP and CopiaFileInterface later read those rows, process the
 * files they name, store returned IDs and mark the rows verified.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using ZaldaLin;

namespace LibBridetiaConnector
{
   /// <summary>
   /// Processo, Classe, Metodo, FormatEnvio, FormatResposta, SvComando, Query, UrlParam, WsStatus,
   /// WsResposta, Erro, Depurar and Manual are inherited members that the methods here set before
   /// calling inherited operations such as enviaPedidoWs, ExecConsulta and FecharBd. Erro is only
   /// ever set to true in this class, so once any step fails it stays raised for the rest of the
   /// instance's life and is written into every later TabLog row.
   /// </summary>
   public class BridetiaConnectDriver : BridetiaConsulta
    {
        // driver
        private string BdFormatDat;
        /// <summary>
        /// BdDatIni, BdDatFim, BdTxt, BDFuncDt and BDFuncDtS, together with BdFormatDat, come from
        /// the TabTipoBd row read by LerConfigBD. They are the date format, the text placed before
        /// and after a date literal, the delimiter for text values, and the expressions substituted
        /// for &lt;DTNOW&gt; and &lt;DTNOWST&gt;. inicializar empties them, so CriarQuery and
        /// LeParametros build usable SQL only after LerConfigBD has found a row.
        /// </summary>
        private string BdDatIni;
        private string BdDatFim;
        private string BdTxt;
        private string BDFuncDt;
        private string BDFuncDtS;
        /// <summary>
        /// Value that alteraDataSincro sends as the last synchronisation time. It is set at
        /// construction and refreshed just before each ExecConsulta call in ExecExportacao, so it
        /// records when the last page was queried, not when its response was processed.
        /// </summary>
        private DateTime DataHoraSinc;
        /// <summary>
        /// Last identifier taken from an XML file, either a client code from ReadXmlClie or an
        /// order number from ReadXmlEnc. IntFichDadosERPxml reads it after each log row, may write
        /// it into the 'id' request parameters, and then clears it.
        /// </summary>
        private string ackID;

        // paginação
        private string mPagCampoOrd;
        /// <summary>
        /// Paging state filled by CriarQuery for the consulta built last. mNumReg is the value from
        /// ContarNumRegistos, used as the total row count. mPagNumReg is the page size from PagNum,
        /// where 0 means no paging. mPagCampoOrd is the outer ORDER BY list, and mOrdenaReg records
        /// whether SqlOrder was non-empty. CriarQuery resets all of them on every call.
        /// </summary>
        private long mNumReg;
        private long mPagNumReg;
        private bool mOrdenaReg;
        private string mUltimoTimeStamp;

        // SQLConnection DB
        private SqlConnection AdoBdApp;
        /// <summary>
        /// Two connections are kept because a SqlConnection without multiple active result sets
        /// allows only one open data reader. The outer loops of ExecExportacao, ExecImportacao,
        /// IntFichRespostas and IntFichDadosERP keep a reader open on AdoBdApp. The commands they
        /// trigger (CriarQuery, LeParametros, RegistaBdLog, AtualizaStatusLog, AtualizaParametroWs,
        /// LerConfigRetail and others) therefore run on AdoBdApp2.
        /// </summary>
        private SqlConnection AdoBdApp2;
        /// <summary>
        /// Set to 1 once ligarBd has opened both connections, and to 0 at the start of inicializar.
        /// Each method here that issues SQL commands checks it first and logs and fails when it is
        /// not 1. The public entry points call inicializar whenever it is not 1.
        /// </summary>
        private byte mAberto;
        /// <summary>
        /// Created in inicializar and null until then, so no logging may happen before inicializar
        /// has run.
        /// </summary>
        private LogFile clsLog;

        private string mDescrProcesso;

        public string DescrProcesso
        {
            get { return mDescrProcesso; }
            set { mDescrProcesso = value; }
        }

        /*!
         * <summary>
         *    A chamada do método que implementa esta classe
         * </summary>
         * <param name="vDepurar">
         *    se true apresenta o percurso do método no log, 
         *    se false não apresenta máis mensagens para além da trazida pelas constantes
         * </param>
         * <returns></returns>
         */
        public BridetiaConnectDriver(bool vDepurar)
        {
            // Only Depurar comes from the caller. The run is marked automatic with no
            // request/response display, and the paging fields start idle (page size 0, timestamp
            // "0") until CriarQuery fills them.
            Depurar = vDepurar;
            DataHoraSinc = DateTime.Now;
            mPagCampoOrd = "";
            mNumReg = 0;
            mPagNumReg = 0;
            mOrdenaReg = false;
            mUltimoTimeStamp = "0";

            Manual = false;
            MostraPedResp = false;
            DescrProcesso = "Automático";
        }

        /*!
      * <summary>
      *    Registar as chamdas dos métodos
      * </summary>
      * <param name="vDepurar">
      *    se true apresenta o percurso do método no log, 
      *    se false não apresenta máis mensagens para além da trazida pelas constantes
      * </param>
      * <param name="vManual">
      *    se processo iniciado fica a true
      * </param>
      * <param name="vMostraPedResp">
      *    se true apresenta o Request e o Response dos pedidos web
      * </param>
      * <param name="vDescrProc">
      *    descrição do processo que aparece na tabela Log
      * </param>
      * <returns></returns>
      */
        public BridetiaConnectDriver(bool vDepurar, bool vManual, bool vMostraPedResp, string vDescrProc)
        {
            // The paging fields are left at their type defaults here, including a null
            // mUltimoTimeStamp. CriarQuery resets them before any use, and alteraDataSincro turns
            // a null or empty timestamp into "0".
            Depurar = vDepurar;
            DataHoraSinc = DateTime.Now;
            Manual = vManual;
            MostraPedResp = vMostraPedResp;
            DescrProcesso = vDescrProc;
        }

        /// <summary>
        /// Turns null into an empty string for AddWithValue. A parameter whose value is null is not
        /// sent at all, and SQL Server then rejects the command for a missing parameter. Example:
        /// ValorParam(null) gives "", ValorParam("Artigos") gives "Artigos".
        /// </summary>
        private static object ValorParam(string vValor)
        {
            return vValor ?? "";
        }

        /*!
         * <summary>
         *    Abre o Log e abre a ligação ao SQL Server
         * </summary>
         * <returns>
         *    true se abrir sem erros, se der erro devolve false
         * </returns>
         */
        private bool inicializar()
        {
            bool result = false;
            // Zeroing the flag makes ligarBd create and open new connections instead of returning
            // early on a previous open state.
            mAberto = 0;

            // The format strings are emptied here and refilled only by LerConfigBD, which every
            // public entry point calls right after this method succeeds.
            BdFormatDat = "";
            BdDatIni = "";
            BdDatFim = "";
            BdTxt = "";
            BDFuncDt = "";
            BDFuncDtS = "";

            // The log object must exist before ligarBd runs, because ligarBd's catch block writes
            // to it.
            clsLog = new LogFile("log", Manual, true);
            clsLog.Perfil = "Sincro";
            clsLog.OperId = "";

            result = ligarBd();

            if (!result)
                return false;

            // setIDProcesso needs an open connection, so it runs only after ligarBd succeeds;
            // without a process ID the whole initialisation fails.
            result = setIDProcesso();

            return result;
        }

        /*!
         * <summary>
         *    Abre a ligação ao SQL Server
         * </summary>
         * <returns>
         *    true se abrir sem erros, se der erro devolve false
         * </returns>
         */
        private bool ligarBd()
        {
            bool result = false;

            // Already-open connections are reused. inicializar zeroes mAberto beforehand, so calls
            // coming from there always reconnect.
            if (mAberto == 1)
                return true;

            AdoBdApp = new SqlConnection();
            AdoBdApp2 = new SqlConnection();

            // An empty Config.ChaveSQL builds the string with no Password entry; otherwise the key
            // is appended. Both connections get identical strings, for example "Data
            // Source=srv;Initial Catalog=bd;Persist Security Info=False;User ID=u;" in the empty
            // case.
            if (Config.ChaveSQL == "")
            {
                AdoBdApp.ConnectionString =
                    "Data Source=" + Config.ServidorSQL + ";" +
                    "Initial Catalog=" + Config.NomeBdSQL + ";" +
                    "Persist Security Info=False;User ID=" + Config.UtilizadorSQL + ";";
                AdoBdApp2.ConnectionString =
                    "Data Source=" + Config.ServidorSQL + ";" +
                    "Initial Catalog=" + Config.NomeBdSQL + ";" +
                    "Persist Security Info=False;User ID=" + Config.UtilizadorSQL + ";";
            }
            else
            {
                AdoBdApp.ConnectionString =
                    "Data Source=" + Config.ServidorSQL + ";" +
                    "Initial Catalog=" + Config.NomeBdSQL + ";" +
                    "Persist Security Info=False;User ID=" + Config.UtilizadorSQL +
                    ";Password=" + Config.ChaveSQL;
                AdoBdApp2.ConnectionString =
                    "Data Source=" + Config.ServidorSQL + ";" +
                    "Initial Catalog=" + Config.NomeBdSQL + ";" +
                    "Persist Security Info=False;User ID=" + Config.UtilizadorSQL + 
                    ";Password=" + Config.ChaveSQL;
            }

            try
            {
                // mAberto becomes 1 only after both Open calls succeed. If the second one throws,
                // the method returns false with Erro set even though the first connection was
                // opened.
                AdoBdApp.Open();
                AdoBdApp2.Open();

                mAberto = 1;
                result = true;
            }
            catch(Exception e)
            {
                // The same pattern runs through every method here: the exception is written to the
                // log file with its source and HResult, Erro is raised, and the caller learns of
                // the failure only through the false return.
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.ligarBd");
                Erro = true;
            }
            
            return result;
        }

        /*!
         * <summary>
         *    Fecha a ligação ao SQL Server
         * </summary>
         * <returns>
         *    true se fechar sem erros, se der erro devolve false
         * </returns>
         */
        public bool FecharBdDriver()
        {
            bool result = false;

            // Closing is attempted only when both connections were opened. Otherwise the method
            // reports success without touching clsLog, which may still be null at that point.
            if (mAberto == 1)
            {
                try
                {
                    AdoBdApp.Close();
                    AdoBdApp2.Close();

                    result = true;
                }
                catch(Exception e)
                {
                    clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.FecharBd");
                    Erro = true;
                }
                // The log file is closed even when closing the connections threw, after the error
                // has been written.
                clsLog.FecharFich();
            }
            else
            {
                result = true;
            }

            return result;
        }

        /*!
         * <summary>
         *    Criar o ID de processo
         *    em tabela Log guardar ID para todas as réplicas de um processo
         * </summary>
         * <returns>
         *    true se criar sem erros, se der erro devolve false
         * </returns>
         */
        private bool setIDProcesso()
        {
            bool result = false;
            string queryStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.setIDProcesso");
                Erro = true;
                return false;
            }

            // SPInsProcesso returns a new process ID through @PrID. Every TabLog row written by
            // RegistaBdLog carries that ID in IDProc, and the response readers filter on it.
            queryStr = "dbo.SPInsProcesso";

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.LerConfigBD");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp);
                myCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlParameter PrDescr = new SqlParameter("@PrDescr", System.Data.SqlDbType.VarChar, 40);
                PrDescr.Direction = System.Data.ParameterDirection.Input;
                PrDescr.Value = DescrProcesso;

                SqlParameter PrPerfil = new SqlParameter("@PrPerfil", System.Data.SqlDbType.VarChar, 20);
                PrPerfil.Direction = System.Data.ParameterDirection.Input;
                PrPerfil.Value = Config.Perfil;

                // BigInt output parameter. After ExecuteNonQuery its Value holds the new ID or
                // DBNull; DBNull's ToString is empty, which leaves Processo unchanged.
                SqlParameter PrID = new SqlParameter("@PrID", System.Data.SqlDbType.BigInt);
                PrID.Direction = System.Data.ParameterDirection.Output;

                myCommand.Parameters.Add(PrDescr);
                myCommand.Parameters.Add(PrPerfil);
                myCommand.Parameters.Add(PrID);

                myCommand.ExecuteNonQuery();

                if (!string.IsNullOrEmpty(PrID.Value.ToString()))
                    Processo = PrID.Value.ToString();

                myCommand.Dispose();

                // Processo is inherited and only overwritten when an ID came back, so a value left
                // by an earlier call on the same instance would also pass this check.
                if(string.IsNullOrEmpty(Processo))
                    return false;

                // The file log object receives the same process ID as the TabLog rows.
                clsLog.Processo = Processo;

                return true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.setIDProcesso");
                Erro = true;
            }

            return result;
        }

        /*!
         * <summary>
         *    Ler configuração de acordo com a base dados
         * </summary>
         * <returns>
         *    true se ler sem erros, se der erro devolve false
         * </returns>
         */
        private bool LerConfigBD()
        {
            bool result = false;
            string queryStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.LerConfigBD");
                Erro = true;
                return false;
            }

            // Reads at most one row. When several rows match Config.TipoBd, only the first
            // returned is used. When none match, the six fields keep the empty values from
            // inicializar and the method returns false, which stops the calling entry point.
            queryStr = "SELECT FormatoData, DataIni, DataFim, Texto, FuncData, FuncDataTs FROM dbo.TabTipoBd WHERE (Codigo = @Codigo)";

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.LerConfigBD");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp);
                myCommand.Parameters.AddWithValue("@Codigo", ValorParam(Config.TipoBd));
                SqlDataReader readerBd = myCommand.ExecuteReader();

                if (readerBd.HasRows)
                {
                    readerBd.Read();

                    BdFormatDat = readerBd.GetValue(0).ToString();
                    BdDatIni = readerBd.GetValue(1).ToString();
                    BdDatFim = readerBd.GetValue(2).ToString();
                    BdTxt = readerBd.GetValue(3).ToString();
                    BDFuncDt = readerBd.GetValue(4).ToString();
                    BDFuncDtS = readerBd.GetValue(5).ToString();

                    result = true;
                }

                readerBd.Close();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.LerConfigBD");
                Erro = true;
            }

            return result;
        }

        /*!
         * <summary>
         *    Converter parâmetros para formato das bases dados
         * </summary>
         * <param name="vQuery">
         *    query original
         * </param>
         * <returns>
         *    query com parametros conforme o driver
         * </returns>
         */
        private string LeParametros(string vQuery)
        {
            string paramStr = vQuery;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.LeParametros");
                Erro = true;
                // Returns an empty string rather than the input when the connection is closed.
                // CriarQuery would then lose its FROM, WHERE, GROUP and HAVING text.
                return "";
            }

            string paramCode = "", myCommandStr;

            // Each TabParametros row for the profile and ERP type names a placeholder <Codigo> and
            // gives its replacement in ValorTxt. Lista marks a ';'-separated list, and Texto marks
            // values that must be wrapped in the delimiter BdTxt.
            myCommandStr = "SELECT Codigo, ValorTxt, Lista, Texto  FROM dbo.TabParametros WHERE (Perfil = @Perfil) AND (Erp = @Erp)";

            if (Depurar)
            {
                clsLog.Escrever(myCommandStr + " :: BridetiaConnectDriver.LeParametros");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(myCommandStr, AdoBdApp2);
                myCommand.Parameters.AddWithValue("@Perfil", ValorParam(Config.Perfil));
                myCommand.Parameters.AddWithValue("@Erp", ValorParam(Config.ErpTipo));
                SqlDataReader readerCode = myCommand.ExecuteReader();

                if (readerCode.HasRows)
                {
                    while (readerCode.Read())
                    {
                        paramCode = readerCode.GetString(1);

                        // Worked example with BdTxt as a single quote and ValorTxt "A;B;C": Lista
                        // and Texto both true gives "A','B','C" and then "'A','B','C'". Lista
                        // alone gives "A,B,C", Texto alone gives "'A;B;C'", and neither leaves
                        // "A;B;C". The Lista forms fit inside an IN (...) list.
                        if (readerCode.GetBoolean(2))
                        {
                            if (readerCode.GetBoolean(3))
                            {
                                paramCode = paramCode.Replace(";", BdTxt + "," + BdTxt);

                                paramCode = BdTxt + paramCode + BdTxt;
                            }
                            else
                                paramCode = paramCode.Replace(";", ",");
                        }
                        else
                        {
                            if (readerCode.GetBoolean(3))
                                paramCode = BdTxt + paramCode + BdTxt;
                        }

                        // Every occurrence of the placeholder is replaced. A placeholder with no
                        // matching row stays in the SQL as written.
                        paramStr = paramStr.Replace("<" + readerCode.GetString(0) + ">", paramCode);
                    }
                }

                readerCode.Close();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.LeParametros");
                Erro = true;
            }

            // After a database error, the text comes back with whatever substitutions were made
            // before the failure.
            return paramStr;
        }//LeParametros

        /*!
         * <summary>
         *    Criar a lista de campos (columns) do método Query (select)
         * </summary>
         * <param name="vClasse">
         *    nome da classe de tabelas (Artigos, Clientes, ...), no caso de valor interno GCO (Encomendas, ...)
         * </param>
         * <param name="vConsulta">
         *    numero da consulta que é lida da tabela TabConsultasCampos
         * </param>
         * <returns>
         *    a lista de campos para a consulta Query (select) do método
         * </returns>
         */
        private string ListaCampos(string vClasse, int vConsulta)
        {
            string camposStr = "";

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.ListaCampos");
                Erro = true;
                return "";
            }

            string queryStr;

            // The consulta number is concatenated as an integer, while ERP type and class go as
            // parameters. Rows with an empty Campo are excluded, and the rest follow the Ordem
            // column.
            queryStr = "SELECT  TOP (100) PERCENT Coluna, Campo FROM dbo.TabConsultaCampos" +
                        "  WHERE     (Erp = @Erp) AND (Classe = @Classe) AND (NumCons = " + vConsulta + ") AND (Campo <> '') ORDER BY Ordem";

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.ListaCampos");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp2);
                myCommand.Parameters.AddWithValue("@Erp", ValorParam(Config.ErpTipo));
                myCommand.Parameters.AddWithValue("@Classe", ValorParam(vClasse));
                SqlDataReader readerConsulta = myCommand.ExecuteReader();

                if (readerConsulta.HasRows)
                {
                    while (readerConsulta.Read())
                    {
                        // Builds "Campo AS Coluna" pairs separated by commas. For example, rows
                        // (ref, A.Codigo) and (nome, A.Nome) give "A.Codigo AS ref, A.Nome AS
                        // nome". An empty result makes CriarQuery return an empty query.
                        if (camposStr.Equals(""))
                            camposStr = readerConsulta.GetString(1) + " AS " + readerConsulta.GetString(0);
                        else
                            camposStr = camposStr + ", " + readerConsulta.GetString(1) + " AS " + readerConsulta.GetString(0);
                    }
                }

                readerConsulta.Close();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.ListaCampos");
                Erro = true;
            }

            if (Depurar)
            {
                clsLog.Escrever("Result: " + camposStr + " :: BridetiaConnectDriver.ListaCampos");
            }

            return camposStr;
        }//ListaCampos

        /*!
         * <summary>
         *    Criar o método Query (select)
         * </summary>
         * <param name="vClasse">
         *    nome da classe de tabelas (Artigos, Clientes, ...), no caso de valor interno GCO (Encomendas, ...)
         * </param>
         * <param name="vConsulta">
         *    numero da consulta que é lida da tabela TabConsultas
         * </param>
         * <returns>
         *    o método Query (select) tal como vai ser passado ao WS ou ERP
         * </returns>
         */
        private string CriarQuery(string vClasse, int vConsulta)
        {
            string queryResult = "";
            string queryStr = "";
            string queryCampos = "";
            string queryOrder = "";
            string PagCont = "";
            string camposTimeStamp = "";
            bool ordenaGroup = false;
            bool dataTimeS = false;

            // Resetting the paging fields first means that a consulta with no TabConsultas row, or
            // an early return, leaves them idle. The previous class's page size is never carried
            // into ExecExportacao's page loop.
            mPagCampoOrd = "";
            mNumReg = 0;
            mPagNumReg = 0;
            mOrdenaReg = false;
            mUltimoTimeStamp = "0";

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.CriarQuery");
                Erro = true;
                return "";
            }

            // Fixed default date rendered with the database's date format, used for <DTSINC> when
            // UltSincro is NULL so the placeholder always has a value.
            string UltSincroStr = string.Format("{0:" + BdFormatDat + "}", new DateTime(1990, 1, 1));
            // Default for <DTSINCST> when UltSincroInt is NULL.
            string UltSincroIntStr = "0";

            queryCampos = ListaCampos(vClasse, vConsulta);

            // Without a field list there is nothing to select, so the consulta yields an empty
            // string.
            if (queryCampos.Equals("")) return "";

            // Only active consultas are read, and only the first matching row is used. Column
            // indexes: 0 SqlFrom, 1 SqlWhere, 2 SqlGroup, 3 SqlHaving, 4 SqlOrder, 5 UltSincro, 6
            // PagNum, 7 PagOrder, 8 PagContagem, 9 UltSincroInt, 10 DataTimeS, 11 CampoTimeStamp.
            string queryStr2 = "SELECT SqlFrom, SqlWhere, SqlGroup, SqlHaving, SqlOrder, UltSincro,PagNum,PagOrder,PagContagem, UltSincroInt, DataTimeS, CampoTimeStamp FROM dbo.TabConsultas WHERE     (Erp = @Erp) AND (Classe = @Classe) AND (NumCons = " + vConsulta + ") AND (Inativo = 0)";

            if (Depurar)
            {
                clsLog.Escrever(queryStr2 + " :: BridetiaConnectDriver.CriarQuery");
            }

            try
            {
                SqlCommand myCommand2 = new SqlCommand(queryStr2, AdoBdApp2);
                myCommand2.Parameters.AddWithValue("@Erp", ValorParam(Config.ErpTipo));
                myCommand2.Parameters.AddWithValue("@Classe", ValorParam(vClasse));
                SqlDataReader readerQuery = myCommand2.ExecuteReader();

                if (readerQuery.HasRows)
                {
                    readerQuery.Read();

                    // The FROM, WHERE, GROUP and HAVING fragments are joined with single spaces in
                    // that order, and no keyword is added, so each stored fragment must carry its
                    // own. The ORDER BY fragment is kept apart in queryOrder so the paging code
                    // can rewrite it.
                    if (!readerQuery.IsDBNull(0)) queryResult = readerQuery.GetValue(0).ToString() + " ";
                    if (!readerQuery.IsDBNull(1)) queryResult = queryResult + readerQuery.GetValue(1).ToString() + " " ;
                    if (!readerQuery.IsDBNull(2)) {
                        queryResult = queryResult + readerQuery.GetValue(2).ToString() + " ";
                        // A non-empty GROUP fragment is passed to ContarNumRegistos through
                        // ordenaGroup.
                        if (!readerQuery.GetValue(2).ToString().Equals("")) ordenaGroup = true;
                    }
                    if (!readerQuery.IsDBNull(3)) queryResult = queryResult + readerQuery.GetValue(3).ToString() + " ";
                    if (!readerQuery.IsDBNull(4))
                    {
                        queryOrder = readerQuery.GetValue(4).ToString() + " ";

                        // mOrdenaReg makes ExecExportacao start the statement with "SELECT TOP
                        // (100) PERCENT " unless Config.TipoBD is 2.
                        if (!readerQuery.GetValue(4).ToString().Equals("")) mOrdenaReg = true;
                    }
                    if (!readerQuery.IsDBNull(5)) UltSincroStr = string.Format("{0:" + BdFormatDat + "}", readerQuery.GetDateTime(5));

                    if (!readerQuery.IsDBNull(6))
                    {
                        mPagNumReg = readerQuery.GetInt32(6);
                    }

                    if (!readerQuery.IsDBNull(9))
                    {
                        UltSincroIntStr = readerQuery.GetValue(9).ToString();
                    }

                    // PagOrder and PagContagem are read only when a page size is set. PagContagem
                    // goes to ContarNumRegistos, and PagOrder becomes the outer ORDER BY list of
                    // each page.
                    if (mPagNumReg > 0)
                    {
                        if (!readerQuery.IsDBNull(7))
                        {
                            mPagCampoOrd = readerQuery.GetValue(7).ToString();
                        }
                        if (!readerQuery.IsDBNull(8))
                        {
                            PagCont = readerQuery.GetValue(8).ToString();
                        }
                    }

                    if (!readerQuery.IsDBNull(10)) dataTimeS = readerQuery.GetBoolean(10);

                    if (!readerQuery.IsDBNull(11)) camposTimeStamp = readerQuery.GetValue(11).ToString();
                }

                readerQuery.Close();
                myCommand2.Dispose();

                // Placeholders are expanded only when a '<' appears after the first character. For
                // example, "WHERE Alterado > <DTSINC>" becomes "WHERE Alterado > " followed by
                // BdDatIni, the formatted last-sync date and BdDatFim. The remaining <Codigo> tags
                // are then resolved by LeParametros from TabParametros.
                if (queryResult.IndexOf("<") > 0)
                {
                    queryResult = queryResult.Replace("<DTNOW>", BDFuncDt);
                    queryResult = queryResult.Replace("<DTSINC>", BdDatIni + UltSincroStr + BdDatFim);
                    queryResult = queryResult.Replace("<DTNOWST>", BDFuncDtS);
                    queryResult = queryResult.Replace("<DTSINCST>", UltSincroIntStr);

                    queryResult = LeParametros(queryResult);
                }

                if (dataTimeS)
                {
                    // With DataTimeS set, ultimoTimeStamp works on the fully expanded query and
                    // the CampoTimeStamp column. Its result is kept for alteraDataSincro.
                    mUltimoTimeStamp = ultimoTimeStamp(queryResult, camposTimeStamp);
                }

                if (mPagNumReg > 0)
                {
                    // The count decides whether paging applies. With PagNum 100 and a count of
                    // 250, paging stays on. With a count of 80, which is not above 100, mPagNumReg
                    // is cleared and the whole result goes out in one query.
                    mNumReg = ContarNumRegistos(queryResult, PagCont, ordenaGroup);

                    if (!(mNumReg > mPagNumReg)) mPagNumReg = 0;

                    if (mPagNumReg > 0)
                    {
                        // For paging, every ordering column becomes descending. "ORDER BY Data,
                        // Codigo " turns into "ORDER BY Data DESC, Codigo ", and ExecExportacao
                        // appends the final " DESC" after the whole text.
                        queryOrder = queryOrder.Replace(",", " DESC,");
                    }
                }

                // The result has no SELECT keyword, which ExecExportacao adds. An exception before
                // this point leaves queryStr empty.
                queryStr = queryCampos + " " + queryResult + queryOrder;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.CriarQuery");
                Erro = true;
            }

            if (Depurar)
            {
                clsLog.Escrever("Result: " + queryStr + " :: BridetiaConnectDriver.CriarQuery");
            }

            return queryStr;
        }//CriarQuery

        /*!
        * <summary>
        *    Atualizar estado de processo de um registo da tabela TabLog em formato WS
        *    (a resultado do processo)
        * </summary>
        * <param name="vIDreg">
        *    ID do registo a atualizar na tabela Log, entranto já criado quando o processo foi iniciado (método Send)
        * </param>
        * <param name="vStatus">
        *    true (OK) ou false (erro)
        * </param>
        * <param name="vNumPag">
        *    numero da página se método paginado
        * </param>
        * <returns>
        *    true se atualizar sem erros, se der erro devolve false
        * </returns>
        */
        private bool AtualizaStatusLog(string vIDreg, bool vStatus, int vNumPag)
        {
            bool result = false;
            string myCommandStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.AtualizaStatusLog");
                Erro = true;
                return false;
            }

            // Setting Verificado = 1 removes the row from the Verificado = 0 scans in
            // IntFichRespostas, IntFichDadosERP and IntFichDadosERPxml, so a response is processed
            // once unless its IDreg is passed explicitly. Status is written as 1 or 0, and NumPag
            // records the page.
            myCommandStr = "UPDATE dbo.TabLog SET Status = " + (vStatus ? "1" : "0") + ", Verificado=1, NumPag = " + vNumPag +
                           " WHERE (IDreg = @IDreg)";

            if (Depurar)
            {
                clsLog.Escrever(myCommandStr + " :: BridetiaConnectDriver.AtualizaStatusLog");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(myCommandStr, AdoBdApp2);
                myCommand.Parameters.AddWithValue("@IDreg", ValorParam(vIDreg));
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                result = true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.AtualizaStatusLog");
                Erro = true;
            }

            return result;
        }//AtualizaStatusLog

        //Escrita no Log Tabela
        /*!
         * <summary>
         *    Criar registo na tabela TabLog em formato WS
         * </summary>
         * <param name="vImporExp">
         *    importar (1) ou exportar (2) dados
         * </param>
         * <param name="vMetodo">
         *    nome do método ws, ou "DELETE" se pedido excepional de apagar dados antes da marcação desde ultima sincro
         * </param>
         * <param name="vNumPag">
         *    numero da página se método paginado
         * </param>
         * <param name="vConsulta">
         *    numero da consulta se método de exportação
         * </param>
         * <returns>
         *    true se registar sem erros, se der erro devolve false
         * </returns>
         */
        private bool RegistaBdLog(byte vImporExp, string vMetodo, int vNumPag, int vConsulta)
        {
            bool result = false;
            string myCommandStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.RegistaBdLog");
                Erro = true;
                return false;
            }

            // A row without a process ID could not be matched by the later IDProc filters, so it
            // is refused.
            if (string.IsNullOrEmpty(Processo))
            {
                clsLog.Escrever("Log Sem ID Processo :: BridetiaConnectDriver.RegistaBdLog");
                Erro = true;
                return false;
            }

            // Column mapping: WsResposta receives the numeric status WsStatus, and WsFicheiro
            // receives the WsResposta member, which the response readers open as a file path.
            // ErroDriver records Erro as it stands now, including failures from earlier classes.
            // Classe comes from the inherited current class. ExecExportacao passes ImpExp 1 and
            // ExecImportacao passes 2.
            myCommandStr = "INSERT INTO  dbo.TabLog WITH (ROWLOCK)  (IDProc, Data, Perfil, ImpExp, Classe, Metodo, WsResposta, WsFicheiro, ErroDriver, NumPag, NumCons) VALUES(" +
                        "@IDProc, GETDATE(),@Perfil, " + vImporExp + ", @Classe, @Metodo, " + WsStatus +
                        ", @WsFicheiro, " + (Erro ? "1" : "0") + ", " + vNumPag + ", " + vConsulta + ")";

            if (Depurar)
            {
                clsLog.Escrever(myCommandStr + " :: BridetiaConnectDriver.RegistaBdLog");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(myCommandStr, AdoBdApp2);
                myCommand.Parameters.AddWithValue("@IDProc", ValorParam(Processo));
                myCommand.Parameters.AddWithValue("@Perfil", ValorParam(Config.Perfil));
                myCommand.Parameters.AddWithValue("@Classe", ValorParam(Classe));
                myCommand.Parameters.AddWithValue("@Metodo", ValorParam(vMetodo));
                myCommand.Parameters.AddWithValue("@WsFicheiro", ValorParam(WsResposta));
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                result = true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.RegistaBdLog");
                Erro = true;
            }

            return result;
        }//RegistaBdLog
        //Escrita no Log Tabela

        // LOG Tabela (1: Método Send: Envia dados da livraria (exportado do ERP))
        /*!
         * <summary>
         *    Criar registo na tabela TabLog em formato de interface de ficheiros
         * </summary>
         * <param name="vMetodo">
         *    data update se erro
         * </param>
         * <param name="vStatus">
         *    true (OK) ou false (erro)
         * </param>
         * <param name="vFile">
         *    nome do ficheiro completo enviado ou recebido
         * </param>
         * <returns>
         *    true se registar sem erros, se der erro devolve false
         * </returns>
         */
        private bool RegistaBdLog(string vMetodo, bool vStatus, string vFile)
        {
            bool result = false;
            string myCommandStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.RegistaBdLog(2)");
                Erro = true;
                return false;
            }

            if (string.IsNullOrEmpty(Processo))
            {
                clsLog.Escrever("Log Sem ID Processo :: BridetiaConnectDriver.RegistaBdLog(2)");
                Erro = true;
                return false;
            }

            // Records a produced file rather than a request. ImpExp is fixed at 4 and Classe at
            // 'Dados ERP', the status goes into both WsResposta and Status, and Verificado is
            // written as 1 so no response reader picks the row up. IntFichDadosERP calls it with
            // vMetodo "FILE".
            myCommandStr = "INSERT INTO  dbo.TabLog WITH (ROWLOCK)  (IDProc, Data, Perfil, ImpExp, Classe, Metodo, WsResposta, WsFicheiro, Status, ErroDriver, Verificado) VALUES(" +
                        "@IDProc, GETDATE(),@Perfil, 4, 'Dados ERP', @Metodo, " + (vStatus ? "1" : "0") +
                        ", @WsFicheiro, " + (vStatus ? "1" : "0") + ", " + (Erro ? "1" : "0") + ", 1)";

            if (Depurar)
            {
                clsLog.Escrever(myCommandStr + " :: BridetiaConnectDriver.RegistaBdLog(2)");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(myCommandStr, AdoBdApp2);
                myCommand.Parameters.AddWithValue("@IDProc", ValorParam(Processo));
                myCommand.Parameters.AddWithValue("@Perfil", ValorParam(Config.Perfil));
                myCommand.Parameters.AddWithValue("@Metodo", ValorParam(vMetodo));
                myCommand.Parameters.AddWithValue("@WsFicheiro", ValorParam(vFile));
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                result = true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.RegistaBdLog(2)");
                Erro = true;
            }

            return result;
        }//RegistaBdLog(2)


        /*!
         * <summary>
         *    Atualizar a data da última sincronização de dados de uma classe
         * </summary>
         * <param name="vClasse">
         *    nome da classe de tabelas (Artigos, Clientes, ...), no caso de valor interno GCO (Encomendas, ...)
         * </param>
         * <returns>
         *    true se atualizar sem erros, se der erro devolve false
         * </returns>
         */
        private bool alteraDataSincro(string vClasse)
        {
            bool result = false;
            string queryStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.alteraDataSincro");
                Erro = true;
                return false;
            }

            // The stored procedure receives the ERP type, the class, DataHoraSinc and
            // mUltimoTimeStamp. CriarQuery reads UltSincro and UltSincroInt from TabConsultas to
            // fill <DTSINC> and <DTSINCST>.
            queryStr = "dbo.SPUpdDataSincro";

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp2);
                myCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlParameter PrErp = new SqlParameter("@PrErp", System.Data.SqlDbType.VarChar, 20);
                PrErp.Direction = System.Data.ParameterDirection.Input;
                PrErp.Value = Config.ErpTipo;

                SqlParameter PrClasse = new SqlParameter("@PrClasse", System.Data.SqlDbType.VarChar, 30);
                PrClasse.Direction = System.Data.ParameterDirection.Input;
                PrClasse.Value = vClasse;

                SqlParameter PrUltSincro = new SqlParameter("@PrUltSincro", System.Data.SqlDbType.DateTime);
                PrUltSincro.Direction = System.Data.ParameterDirection.Input;
                PrUltSincro.Value = DataHoraSinc;

                // A null or empty value falls back to "0". The string is converted to BigInt only
                // when the command runs, so a non-numeric value throws into the catch below.
                if (string.IsNullOrEmpty(mUltimoTimeStamp))
                    mUltimoTimeStamp = "0";

                SqlParameter PrUltSincroInt = new SqlParameter("@PrUltSincroInt", System.Data.SqlDbType.BigInt);
                PrUltSincroInt.Direction = System.Data.ParameterDirection.Input;
                PrUltSincroInt.Value = mUltimoTimeStamp;

                myCommand.Parameters.Add(PrErp);
                myCommand.Parameters.Add(PrClasse);
                myCommand.Parameters.Add(PrUltSincro);
                myCommand.Parameters.Add(PrUltSincroInt);

                myCommand.ExecuteNonQuery();

                myCommand.Dispose();

                result = true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.alteraDataSincro");
                Erro = true;
            }

            return result;
        }//alteraDataSincro

        /*!
         * <summary>
         *    Enviar os dados de uma ou todas as classes para WS SysDif (método Send: Envia dados da livraria (exportado do ERP))
         * </summary>
         * <param name="vOpcao">
         *    enviar Clientes(C), Artigos(A), ou todas(A)
         * </param>
         * <param name="vClasse">
         *    nome da classe de tabelas (Artigos, Clientes, ...), no caso de valor interno GCO (Encomendas, ...)
         * </param>
         * <param name="vMetPerso">
         *    nome do metodo "Send" ou substitui parâmetro nome método (passado via parâmetro em runtime)
         * </param>
         * <param name="vFormatE">
         *    formato (como fica) ou substitui parâmetro formato envio (passado via parâmetro em runtime)
         * </param>
         * <param name="vFormatR">
         *    formato (como fica) ou substitui parâmetro formato resposta (passado via parâmetro em runtime)
         * </param>
         * <returns>
         *    true se enviar sem erros, se der erro devolve false
         * </returns>
         */
        public bool ExecExportacao(string vOpcao, string vClasse, string vMetPerso, string vFormatE, string vFormatR)
        {
            int paginaNum = 1;
            long regNumX = 0;
            int numCons = 0;
            string campoOrdem = "";
            bool returnAux = false;

            // On first use the instance connects, creates the process and loads the format
            // strings. Later calls reuse the open connections and the same process ID.
            if (mAberto != 1)
            {
                returnAux = inicializar();

                if (!returnAux)
                {
                    clsLog.Escrever("Result = false (inicializar) :: BridetiaConnectDriver.ExecExportacao");
                    Erro = true;
                    return false;
                }

                returnAux = LerConfigBD();

                if (!returnAux)
                {
                    clsLog.Escrever("Result = false (LerConfigBD) :: BridetiaConnectDriver.ExecExportacao");
                    Erro = true;
                    return false;
                }
            }

            // Each row pairs a class with one of its consultas, so a class with several active
            // consultas is exported once per consulta, in OrdemExe order. Columns: 0 class code, 1
            // command, 2 send format, 3 reply format, 4 method, 5 ApagaTab, 6 NumCons.
            string queryStr = @"SELECT TOP (100) PERCENT dbo.TabClasses.Codigo, dbo.TabClasses.Comando, dbo.TabClasses.FormatEnvio, dbo.TabClasses.FormatResposta, dbo.TabClasses.Metodo, dbo.TabConsultas.ApagaTab, dbo.TabConsultas.NumCons FROM dbo.TabClasses INNER JOIN dbo.TabConsultas ON dbo.TabClasses.Codigo = dbo.TabConsultas.Classe ";

            // A class name selects that class only. Otherwise an empty option selects every export
            // class outside the excluded Grupo value, and a non-empty option is matched against
            // Grupo. All three parameters are added below whichever branch ran; the text uses only
            // those it names.
            if (!vClasse.Equals(""))
                queryStr = queryStr + "WHERE     (dbo.TabConsultas.Inativo = 0) AND (dbo.TabConsultas.Erp = @Erp) AND (dbo.TabConsultas.Classe = @Classe) AND (dbo.TabClasses.ImpExp = 1) ORDER BY dbo.TabClasses.OrdemExe";
            else if(vOpcao.Equals(""))
                queryStr = queryStr + "WHERE     (dbo.TabConsultas.Inativo = 0) AND (dbo.TabConsultas.Erp = @Erp) AND (dbo.TabClasses.Grupo <> 'SISD') AND (dbo.TabClasses.ImpExp = 1) ORDER BY dbo.TabClasses.OrdemExe";
            else
                queryStr = queryStr + "WHERE     (dbo.TabConsultas.Inativo = 0) AND (dbo.TabConsultas.Erp = @Erp) AND (dbo.TabClasses.Grupo = @Grupo) AND (dbo.TabClasses.ImpExp = 1) ORDER BY dbo.TabClasses.OrdemExe";

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.ExecExportacao");
            }

            // A non-empty format or method from the caller applies to every class. Empty ones are
            // replaced per row from TabClasses.
            FormatEnvio = vFormatE;
            FormatResposta = vFormatR;
            Metodo = vMetPerso;
            SqlDataReader readerConsultas = null;

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp);
                myCommand.Parameters.AddWithValue("@Erp", ValorParam(Config.ErpTipo));
                myCommand.Parameters.AddWithValue("@Classe", ValorParam(vClasse));
                myCommand.Parameters.AddWithValue("@Grupo", ValorParam(vOpcao));
                readerConsultas = myCommand.ExecuteReader();

                // When no class qualifies there is nothing to send, and that counts as success.
                if (readerConsultas.HasRows)
                {

                    // Called only when at least one class qualifies; its failure ends the run
                    // before any request is sent.
                    returnAux = ligarBd(Manual, "1");

                    if (!returnAux)
                    {
                        clsLog.Escrever("Result = false (Consulta.ligarBd) :: BridetiaConnectDriver.ExecExportacao");
                        Erro = true;
                        readerConsultas.Close();
                        return false;
                    }

                    // This loop holds the reader open on AdoBdApp, so everything it calls that
                    // issues SQL uses AdoBdApp2.
                    while (readerConsultas.Read())
                    {
                        Classe = readerConsultas.GetValue(0).ToString();
                        SvComando = readerConsultas.GetValue(1).ToString();

                        if (vFormatE.Equals(""))
                            FormatEnvio = readerConsultas.GetValue(2).ToString();

                        if (vFormatR.Equals(""))
                            FormatResposta = readerConsultas.GetValue(3).ToString();

                        if (vMetPerso.Equals(""))
                            Metodo = readerConsultas.GetValue(4).ToString();

                        numCons = int.Parse(readerConsultas.GetValue(6).ToString());

                        // Cleared per class so a log row never shows the previous class's status
                        // or file.
                        WsStatus = 0;
                        WsResposta = "";

                        // CriarQuery also sets the paging fields read below, so it must run before
                        // Query and regNumX are set.
                        campoOrdem = CriarQuery(Classe, numCons);

                        // With an ORDER BY, the prefix is "SELECT TOP (100) PERCENT ", except for
                        // Config.TipoBD 2, which gets a plain "SELECT ". This Query is the one
                        // used when paging is off.
                        if (mOrdenaReg)
                        {
                            if (Config.TipoBD == 2)
                                Query = @"SELECT ";
                            else
                                Query = @"SELECT TOP (100) PERCENT ";
                        }
                        else
                            Query = @"SELECT ";

                        Query = Query + campoOrdem;

                        // regNumX starts at the total count and shrinks by one page per pass.
                        regNumX = mNumReg;

                        // ApagaTab sends a separate "DELETE" request before the data and logs it
                        // only when its status exceeds 300. A failed DELETE raises Erro, but the
                        // export of the class still continues.
                        if (readerConsultas.GetBoolean(5)) //ApagaTab
                        {

                            if (Depurar)
                            {
                                clsLog.Escrever("EXECUTAR classe " + Classe + " Comando: DELETE Formato envio: " + FormatEnvio + " Formato resposta: " +
                                        FormatResposta + " Consulta: " + numCons + " :: BridetiaConnectDriver.ExecExportacao");
                            }

                            returnAux = enviaPedidoWs("DELETE", "", 0, 0);

                            if (!returnAux)
                            {
                                clsLog.Escrever("Comando: DELETE Result = false (Consulta.enviaPedidoWs) :: BridetiaConnectDriver.ExecExportacao");
                                Erro = true;
                            }

                            if (WsStatus > 300)
                            {
                                returnAux = RegistaBdLog(1, "DELETE", 0, 0);
                            }

                            WsStatus = 0;
                            WsResposta = "";
                        }

                        if (Depurar)
                        {
                            clsLog.Escrever("EXECUTAR classe " + Classe + " Formato envio: " + FormatEnvio + " Formato resposta: " +
                                FormatResposta + " Consulta: " + numCons + " :: BridetiaConnectDriver.ExecExportacao");
                        }

                        paginaNum = 1;

                        // Paging trace with a count of 250 and PagNum 100. Pass 1 uses regNumX 250
                        // and continues because 250 > 100. Pass 2 uses 150 and continues. Pass 3
                        // uses 50 and stops, since 50 is not above 100. Without paging, regNumX is
                        // 0 and the body runs once with the Query built above.
                        do
                        {
                            if (mPagNumReg > 0)
                            {
                                if (paginaNum > 1)
                                {
                                   regNumX = regNumX - mPagNumReg;
                                    if (regNumX < 0)
                                        regNumX = mPagNumReg;
                                }
                               
                                // The inner SELECT takes regNumX rows in descending order, and the
                                // outer TOP keeps mPagNumReg of them in mPagCampoOrd order. When
                                // PagOrder sorts the same columns ascending, the passes yield rows
                                // 1-100, 101-200 and 201-250. Type 2 gets TOP without parentheses
                                // and a closing semicolon.
                                if (Config.TipoBD == 2)
                                    Query = "SELECT TOP " + mPagNumReg + @" * FROM ( SELECT TOP " + regNumX + @" " + campoOrdem + " DESC ) AS tabtmsv ORDER BY " + mPagCampoOrd + ";";
                                else
                                    Query = @"SELECT TOP (" + mPagNumReg + @") * FROM ( SELECT TOP (" + regNumX + @") " + campoOrdem + " DESC ) AS tabtmsv ORDER BY " + mPagCampoOrd;
                            }
                            else
                                regNumX = 0;

                            // Taken before each page, so the time later stored by alteraDataSincro
                            // is when the last page was queried.
                            DataHoraSinc = DateTime.Now;

                            // A failed page is still logged, then FecharBd is called, the reader
                            // is closed, and the remaining pages and classes are skipped.
                            returnAux = ExecConsulta(paginaNum, numCons);

                            if (!returnAux)
                            {
                                clsLog.Escrever("Result = false (Consulta.ExecConsulta) :: BridetiaConnectDriver.ExecExportacao");
                                Erro = true;
                                returnAux = RegistaBdLog(1, Metodo, paginaNum, numCons);
                                returnAux = FecharBd();
                                readerConsultas.Close();
                                return false;
                            }

                            // One TabLog row per page, carrying the page and consulta numbers.
                            // IntFichRespostas later evaluates its response.
                            returnAux = RegistaBdLog(1, Metodo, paginaNum, numCons);

                            // The page number grows only in paged mode, so unpaged consultas
                            // always log page 1.
                            if (mPagNumReg > 0)
                                paginaNum++;

                        } while (regNumX > mPagNumReg);
                    }
                    returnAux = FecharBd();

                    if (!returnAux)
                    {
                        clsLog.Escrever("Result = false (Consulta.FecharBd) :: BridetiaConnectDriver.ExecExportacao");
                        Erro = true;
                        readerConsultas.Close();
                        return false;
                    }
                }
                else
                    returnAux = true;

                readerConsultas.Close();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.ExecExportacao");
                Erro = true;
                // The reader is closed to free the connection. The method then returns whatever
                // returnAux held when the exception was thrown.
                if (readerConsultas != null) readerConsultas.Close();
                FecharBd();
            }

            return returnAux;
        }//ExecExportacao


        /*!
         * <summary>
         *    Pedir os dados de uma ou todas as classes do WS SysDif (método Request: Pede dados da livraria (recebe para o ERP))
         * </summary>
         * <param name="vOpcao">
         *    enviar Clientes(C), Artigos(A), ou todas(A)
         * </param>
         * <param name="vClasse">
         *    nome da classe de tabelas (Artigos, Clientes, ...), no caso de valor interno GCO (Encomendas, ...)
         * </param>
         * <param name="vMetPerso">
         *    nome do metodo "Send" ou substitui parâmetro nome método (passado via parâmetro em runtime)
         * </param>
         * <param name="vFormatE">
         *    formato (como fica) ou substitui parâmetro formato envio (passado via parâmetro em runtime)
         * </param>
         * <param name="vFormatR">
         *    formato (como fica) ou substitui parâmetro formato resposta (passado via parâmetro em runtime)
         * </param>
         * <returns>
         *    true se pedir sem erros, se der erro devolve false
         * </returns>
         */
        public bool ExecImportacao(string vOpcao, string vClasse, string vMetPerso, string vFormatE, string vFormatR)
        {
            bool result = false;

            // Same lazy start as the export: connect, create the process and load formats only
            // when no connection is open yet.
            if (mAberto != 1)
            {
                result = inicializar();

                if (!result)
                {
                    clsLog.Escrever("Result = false (inicializar) :: BridetiaConnectDriver.ExecImportacao");
                    Erro = true;
                    return false;
                }

                result = LerConfigBD();

                if (!result)
                {
                    clsLog.Escrever("Result = false (LerConfigBD) :: BridetiaConnectDriver.ExecImportacao");
                    Erro = true;
                    return false;
                }
            }

            // Import classes come from TabClasses joined with TabClassesERP (ImpExp = 2, active
            // for the ERP type). There is no consulta or SELECT text, only request parameters.
            string queryStr = @"SELECT TOP (100) PERCENT dbo.TabClasses.Codigo, dbo.TabClasses.Comando, dbo.TabClasses.FormatEnvio, dbo.TabClasses.FormatResposta, dbo.TabClasses.Metodo FROM dbo.TabClasses INNER JOIN dbo.TabClassesERP ON dbo.TabClasses.Codigo = dbo.TabClassesERP.Codigo ";

            // Same selection rule as the export, except that an empty option takes every import
            // class with no Grupo exclusion.
            if (!vClasse.Equals(""))
                queryStr = queryStr + "WHERE (dbo.TabClassesERP.Inativo = 0) AND (dbo.TabClasses.ImpExp = 2) AND (dbo.TabClasses.Codigo = @Classe" +
                    ")  AND  (dbo.TabClassesERP.Erp = @Erp) ORDER BY dbo.TabClasses.OrdemExe";
            else if(vOpcao.Equals(""))
                queryStr = queryStr + "WHERE (dbo.TabClassesERP.Inativo = 0) AND (dbo.TabClasses.ImpExp = 2)  AND (dbo.TabClassesERP.Erp = @Erp" + 
                    ") ORDER BY dbo.TabClasses.OrdemExe";
            else
                queryStr = queryStr + "WHERE (dbo.TabClassesERP.Inativo = 0) AND (dbo.TabClasses.ImpExp = 2) AND (dbo.TabClasses.Grupo = @Grupo" + 
                    ") AND (dbo.TabClassesERP.Erp = @Erp) ORDER BY dbo.TabClasses.OrdemExe";

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.ExecImportacao");
            }

            FormatEnvio = vFormatE;
            FormatResposta = vFormatR;
            Metodo = vMetPerso;

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp);
                myCommand.Parameters.AddWithValue("@Erp", ValorParam(Config.ErpTipo));
                myCommand.Parameters.AddWithValue("@Classe", ValorParam(vClasse));
                myCommand.Parameters.AddWithValue("@Grupo", ValorParam(vOpcao));
                SqlDataReader readerConsultas = myCommand.ExecuteReader();

                if (readerConsultas.HasRows)
                {
                    inicializarLog(Manual, "2");

                    while (readerConsultas.Read())
                    {
                        Classe = readerConsultas.GetValue(0).ToString();
                        SvComando = readerConsultas.GetValue(1).ToString();

                        if (vFormatE.Equals(""))
                            FormatEnvio = readerConsultas.GetValue(2).ToString();

                        if (vFormatR.Equals(""))
                            FormatResposta = readerConsultas.GetValue(3).ToString();

                        if (vMetPerso.Equals(""))
                            Metodo = readerConsultas.GetValue(4).ToString();

                        WsStatus = 0;
                        WsResposta = "";

                        // UrlParam is replaced only when the class has at least one
                        // TabWsParametros row; otherwise the previous class's parameters stay in
                        // UrlParam. The returned flag is overwritten by the request result below.
                        result = LerParametrosWS();

                        if (Depurar)
                        {
                            clsLog.Escrever("EXECUTAR WebService: classe " + Classe + " Comando: " + Metodo + " Formato envio: " + FormatEnvio +
                                " Formato resposta: " + FormatResposta + " :: BridetiaConnectDriver.ExecImportacao");
                        }

                        // A failed request shuts down and returns false at once, leaving later
                        // classes unrequested and this one unlogged.
                        result = enviaPedidoWs(Metodo, "", 0, 0);

                        if (!result)
                        {
                            clsLog.Escrever("Comando: " + Metodo + " Result = false (Consulta.enviaPedidoWs) :: BridetiaConnectDriver.ExecImportacao");
                            Erro = true;
                            result = FecharBd();
                            readerConsultas.Close();
                            myCommand.Dispose();
                            return false;
                        }

                        // Logged with ImpExp 2 and page 0. IntFichDadosERP later reads these rows
                        // and processes the files they name.
                        result = RegistaBdLog(2, Metodo, 0, 0);
                    }

                    result = FecharBd();

                    if (!result)
                    {
                        clsLog.Escrever("Result = false (Consulta.FecharBd) :: BridetiaConnectDriver.ExecImportacao");
                        Erro = true;
                        readerConsultas.Close();
                        return false;
                    }
                }
                else
                    result = true;

                readerConsultas.Close();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.ExecImportacao");
                Erro = true;
            }

            return result;
        }//ExecImportacao

        /*!
         * <summary>
         *    Gestão das respostas obtidas em LOG Tabela e 
         *    Atualizar a data da última sincronização de dados da classe
         * </summary>
         * <param name="vImpExp">
         *    importar (1) ou exportar (2) dados
         * </param>
         * <param name="vClasse">
         *    nome da classe de tabelas (Artigos, Clientes, ...), no caso de valor interno GCO (Encomendas, ...)
         * </param>
         * <param name="vIDLog">
         *    se diferente de vazio esta a ser chamado manualmente e codigo passado é do id da tabela
         * </param>
         * <param name="vUpdData">
         *    se true executa método para atualizar a data ultima sincronização na tabela TabClassesERP
         * </param>
         * <returns>
         *    true se atualizar sem erros, se der erro devolve false
         * </returns>
         */
        public bool IntFichRespostas(string vImpExp, string vClasse, string vIDLog, bool vUpdData)
        {
            bool result = false;
            int wsStatus = 0;
            string fileResp = "";
            string logID = "0";
            bool respOk = false;
            int respPag = 0;
            string queryStr;

            if (mAberto != 1)
            {
                result = inicializar();

                if (!result)
                {
                    clsLog.Escrever("Result = false (inicializar) :: BridetiaConnectDriver.IntFichRespostas");
                    Erro = true;
                    return false;
                }

                result = LerConfigBD();

                if (!result)
                {
                    clsLog.Escrever("Result = false (LerConfigBD) :: BridetiaConnectDriver.IntFichRespostas");
                    Erro = true;
                    return false;
                }
            }

            // Selects this profile's unverified rows of the given direction in IDreg order,
            // narrowed to the current process when one exists and to one class when given. A
            // non-empty vIDLog replaces the whole query with a lookup of that single row, verified
            // or not, so a row can be checked again by hand.
            queryStr = "SELECT  TOP (100) PERCENT Classe, WsResposta, WsFicheiro, IDreg, NumPag FROM dbo.TabLog WHERE (Perfil = @Perfil) AND (Verificado = 0) AND (ImpExp = @ImpExp)";

            if (!string.IsNullOrEmpty(Processo))
            {
                queryStr = queryStr + " AND (IDProc = @IDProc)";
            }

            if (!vClasse.Equals(""))
            {
                queryStr = queryStr + " AND (Classe = @Classe)";
            }

            queryStr = queryStr + " ORDER BY IDreg";

            if (!string.IsNullOrEmpty(vIDLog))
            {
                queryStr = "SELECT Classe, WsResposta, WsFicheiro, IDreg, NumPag FROM dbo.TabLog WHERE (IDreg = @IDreg)";
            }

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.IntFichRespostas");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp);
                myCommand.Parameters.AddWithValue("@Perfil", ValorParam(Config.Perfil));
                myCommand.Parameters.AddWithValue("@ImpExp", ValorParam(vImpExp));
                myCommand.Parameters.AddWithValue("@IDProc", ValorParam(Processo));
                myCommand.Parameters.AddWithValue("@Classe", ValorParam(vClasse));
                myCommand.Parameters.AddWithValue("@IDreg", ValorParam(vIDLog));
                SqlDataReader readerBd = myCommand.ExecuteReader();

                if (readerBd.HasRows)
                {
                    while (readerBd.Read())
                    {
                        // respOk starts true for every row and is lowered only by the checks
                        // below.
                        respOk = true;

                        vClasse = readerBd.GetValue(0).ToString();
                        // The WsResposta column holds the numeric status written by RegistaBdLog.
                        // GetSqlInt32 on NULL gives SqlInt32.Null, and casting that to int throws,
                        // which ends the loop in the catch.
                        wsStatus = (int)readerBd.GetSqlInt32(1);
                        fileResp = readerBd.GetValue(2).ToString();
                        logID = readerBd.GetValue(3).ToString();
                        respPag = (int)readerBd.GetSqlInt32(4);

                        // A status below 400 is a success. With Config.WebRep set, the response
                        // file is opened and any status_code below 1 marks the row failed; codes
                        // 1, 1, 0 give false. With WebRep off, every status below 400 is a
                        // success.
                        if (wsStatus < 400)
                        {
                            if (Config.WebRep)
                            {
                                if (!string.IsNullOrEmpty(fileResp))
                                {
                                    // The format is chosen by the last three characters. "xml" is
                                    // parsed as XML, and anything else is read as JSON with a
                                    // "tabela" array whose elements carry status_code. A file name
                                    // shorter than three characters throws here.
                                    string fileExt = fileResp.Substring(fileResp.Length - 3);
                                    fileExt = fileExt.ToLower();

                                    if (fileExt.Equals("xml"))
                                    {
                                        XElement clsXML = XElement.Load(fileResp);

                                        IEnumerable<string> statusCodes =
                                            from el in clsXML.Descendants("status_code")
                                            select (string)el.Value;

                                        // int.Parse throws on an empty or non-numeric status_code,
                                        // which the catch below turns into Erro.
                                        if (statusCodes != null) foreach (string statusCode in statusCodes) if (int.Parse(statusCode) < 1) respOk = false;
                                    }
                                    else
                                    {
                                        JObject respostaJson = JObject.Parse(File.ReadAllText(fileResp));

                                        IEnumerable<string> statusCodes =
                                            from el in respostaJson["tabela"]
                                            select (string)el["status_code"];

                                        if (statusCodes != null) foreach (string statusCode in statusCodes) if (int.Parse(statusCode) < 1) respOk = false;
                                    }
                                }
                            }
                            else
                                respOk = true;
                        }
                        else
                        {
                            respOk = false;
                        }

                        if (Depurar)
                        {
                            clsLog.Escrever("ID: " + logID + " Resposta: " + respOk + " Ficheiro resposta: " + fileResp + 
                                " :: BridetiaConnectDriver.IntFichRespostas");
                        }

                        // With vUpdData set, the class's sync data is updated for every row read,
                        // whether or not its response was good.
                        if (vUpdData)
                        {
                            result = alteraDataSincro(vClasse);

                            if (!result)
                            {
                                clsLog.Escrever("Result = false (alteraDataSincro) :: BridetiaConnectDriver.IntFichRespostas");
                            }
                        }

                        // Marks the row verified with the evaluated status. Failures here are only
                        // logged, so the loop goes on, and the method's result reflects the last
                        // row.
                        result = AtualizaStatusLog(logID, respOk, respPag);

                        if (!result)
                        {
                            clsLog.Escrever("Result = false (AtualizaStatusLog) :: BridetiaConnectDriver.IntFichRespostas");
                        }
                    }
                }
                else
                    result = true;

                readerBd.Close();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.IntFichRespostas");
                Erro = true;
            }

            return result;
        }//IntFichRespostas


        // Configuração (interface de ficheiros)


        /*!
         * <summary>
         *    Ler configurações da base dados e passar para a classe Retail prencher o parametros default
         * </summary>
         * <param name="clsRtl">
         *    classe de dados Retail, se o driver for Retail, em qualquer outro driver só é criada a classe mas não se passam dados para ela
         * </param>
         * <returns>
         *    true se atualizar sem erros, se der erro devolve false
         * </returns>
         */
        private bool LerConfigRetail(RetailOc clsRtl)
        {
            bool result = false;
            string queryStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.LerConfigRetail");
                Erro = true;
                return false;
            }


            // Every TabErpCampos row for the profile and ERP type is handed to setValorDef as a
            // code/value pair. The method returns true only when at least one row was found, so an
            // empty table reads as failure although callers continue.
            queryStr = "SELECT Codigo, ValorTxt FROM dbo.TabErpCampos " +
                " WHERE (Perfil = @Perfil) AND (Erp = @Erp) ";

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.LerConfigRetail");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp2);
                myCommand.Parameters.AddWithValue("@Perfil", ValorParam(Config.Perfil));
                myCommand.Parameters.AddWithValue("@Erp", ValorParam(Config.ErpTipo));
                SqlDataReader readerConf = myCommand.ExecuteReader();

                if (readerConf.HasRows)
                {
                    while (readerConf.Read())
                    {
                        string eCodigo = readerConf.GetValue(0).ToString();
                        string eValor = readerConf.GetValue(1).ToString();

                        clsRtl.setValorDef(eCodigo, eValor);

                        result = true;
                    }
                }

                readerConf.Close();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.LerConfigRetail");
                Erro = true;
            }

            return result;
        }


        /*!
         * <summary>
         *    Atualizar os dados do último envio Ws SysDif de encomendas
         * </summary>
         * <param name="vClasse">
                        //nome da classe de tabelas (Artigos, Clientes, ...), no caso de valor interno GCO (Encomendas, ...)
         * </param>
         * <returns>
         *    true se atualizar sem erros, se der erro devolve false
         * </returns>
         */
        private bool formatMsgWSACK(string vClasse)
        {
            bool result = false;
            string queryStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.formatMsgWSACK");
                Erro = true;
                return false;
            }


            // The acknowledgement class is found by suffixing "Ack", so "Encomenda" is looked up
            // as "EncomendaAck". Its formats, command and method are loaded into the inherited
            // members; when no row exists they stay unchanged and the method returns false.
            queryStr = "SELECT FormatEnvio, FormatResposta, Comando, Metodo FROM dbo.TabClasses WHERE (Codigo = @Codigo)";

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.formatMsgWSACK");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp2);
                myCommand.Parameters.AddWithValue("@Codigo", vClasse + "Ack");
                SqlDataReader readerClas = myCommand.ExecuteReader();

                if (readerClas.HasRows)
                {
                    readerClas.Read();

                    FormatEnvio = readerClas.GetValue(0).ToString();
                    FormatResposta = readerClas.GetValue(1).ToString();
                    SvComando = readerClas.GetValue(2).ToString();
                    Metodo = readerClas.GetValue(3).ToString();

                    result = true;
                }

                readerClas.Close();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.formatMsgWSACK");
                Erro = true;
            }

            return result;
        }


        /*!
         * <summary>
         *    Atualizar os parâmetros do WS
         * </summary>
         * <returns>
         *    true se atualizar sem erros, se der erro devolve false
         * </returns>
         */
        private bool LerParametrosWS()
        {
            bool result = false;
            string parStr = "";
            string queryStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.LerParametrosWS");
                Erro = true;
                return false;
            }


            queryStr = "SELECT Codigo, Valor FROM dbo.TabWsParametros " +
                " WHERE (Perfil = @Perfil) AND (Erp = @Erp) AND (Classe = @Classe)";

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.LerParametrosWS");
            }
            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp2);
                myCommand.Parameters.AddWithValue("@Perfil", ValorParam(Config.Perfil));
                myCommand.Parameters.AddWithValue("@Erp", ValorParam(Config.ErpTipo));
                myCommand.Parameters.AddWithValue("@Classe", ValorParam(Classe));
                SqlDataReader readerCl = myCommand.ExecuteReader();

                if (readerCl.HasRows)
                {
                    while (readerCl.Read())
                    {
                        // Builds a query-string style list: rows (id, 15) and (limit, 50) give
                        // "id=15&limit=50". Values are joined as read, with no escaping, in the
                        // order the server returns them, since there is no ORDER BY.
                        if (string.IsNullOrEmpty(parStr))
                            parStr = readerCl.GetValue(0).ToString();
                        else
                            parStr = parStr + "&" + readerCl.GetValue(0).ToString();

                        parStr = parStr + "=" + readerCl.GetValue(1).ToString();

                        result = true;
                    }
                }

                readerCl.Close();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.LerParametrosWS");
                Erro = true;
            }

            if(result)
                UrlParam = parStr;

            return result;
        }


        /*!
         * <summary>
         *    Atualizar os parâmetros do WS
         * </summary>
         * <param name="vClasse">
                        //nome da classe de tabelas (Artigos, Clientes, ...), no caso de valor interno GCO (Encomendas, ...)
         * </param>
         * <param name="vValor">
         *    o valor do campo código/"id" no retorno
         * </param>
         * <returns>
         *    true se atualizar sem erros, se der erro devolve false
         * </returns>
         */
        private bool AtualizaParametroWs(string vClasse, string vValor)
        {
            bool result = false;
            string queryStr;

            // An empty value means nothing was acknowledged, so the stored id is kept and success
            // is reported.
            if (string.IsNullOrEmpty(vValor))
                return true;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.AtualizaParametroWs");
                Erro = true;
                return false;
            }


            // Writes the acknowledged identifier into the class's 'id' parameter row.
            // LerParametrosWS sends it with the next request of that class.
            queryStr = "UPDATE dbo.TabWsParametros SET Valor = @Valor WHERE" +
                " (Perfil = @Perfil) AND (Erp = @Erp) AND (Classe = @Classe) " +
                    " AND (Codigo = 'id')";

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.AtualizaParametroWs");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp2);
                myCommand.Parameters.AddWithValue("@Valor", vValor);
                myCommand.Parameters.AddWithValue("@Perfil", ValorParam(Config.Perfil));
                myCommand.Parameters.AddWithValue("@Erp", ValorParam(Config.ErpTipo));
                myCommand.Parameters.AddWithValue("@Classe", ValorParam(vClasse));
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                result = true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.AtualizaParametroWs");
                Erro = true;
            }

            return result;
        }//AtualizaParametroWs



        /*!
         * <summary>
         *    Processar respostas
         * </summary>
         * <param name="vImpExp">
         *    importar (1) ou exportar (2) dados
         * </param>
         * <param name="vClasse">
                        //nome da classe de tabelas (Artigos, Clientes, ...), no caso de valor interno GCO (Encomendas, ...)
         * </param>
         * <param name="vIDLog">
         *    se diferente de vazio esta a ser chamado manualmente e codigo passado é do id da tabela
         * </param>
         * <returns>
         *    true se atualizar sem erros, se der erro devolve false
         * </returns>
         */
        public bool IntFichDadosERP(string vImpExp, string vClasse, string vIDLog)
        {
            // The two ERP types matched here take the XML route, where files are read in this
            // class by ReadXmlClie and ReadXmlEnc. Every other type hands its files to RetailOc.
            if (Config.ErpTipo.Equals("Gestexper_Gco") || Config.ErpTipo.Equals("Next_NGco"))
            {

                return IntFichDadosERPxml(vImpExp, vClasse, vIDLog); 
            }
            else
            {
                bool result = false;
                int wsStatus = 0;
                string fileResp = "";
                string logID = "0";
                int respPag = 0;
                string queryStr;

                if (mAberto != 1)
                {
                    result = inicializar();

                    if (!result)
                    {
                        clsLog.Escrever("Result = false (inicializar) :: BridetiaConnectDriver.IntFichDadosERP");
                        Erro = true;
                        return false;
                    }

                    result = LerConfigBD();

                    if (!result)
                    {
                        clsLog.Escrever("Result = false (LerConfigBD) :: BridetiaConnectDriver.IntFichDadosERP");
                        Erro = true;
                        return false;
                    }
                }

                // Same row selection as IntFichRespostas, plus IDProc, which names the process
                // whose files are read.
                queryStr = "SELECT  TOP (100) PERCENT Classe, WsResposta, WsFicheiro, IDreg, IDProc, NumPag " +
                    " FROM dbo.TabLog WHERE (Perfil = @Perfil) AND (Verificado = 0) AND (ImpExp = @ImpExp)";

                if (!string.IsNullOrEmpty(Processo))
                {
                    queryStr = queryStr + " AND (IDProc = @IDProc)";
                }

                if (!vClasse.Equals(""))
                {
                    queryStr = queryStr + " AND (Classe = @Classe)";
                }

                queryStr = queryStr + " ORDER BY IDreg";

                if (!string.IsNullOrEmpty(vIDLog))
                {
                    queryStr = "SELECT Classe, WsResposta, WsFicheiro, IDreg, IDProc, NumPag FROM dbo.TabLog WHERE (IDreg = @IDreg)";
                }

                if (Depurar)
                {
                    clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.IntFichDadosERP");
                }

                inicializarLog(Manual, vImpExp + "a");
                try
                {
                    SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp);
                    myCommand.Parameters.AddWithValue("@Perfil", ValorParam(Config.Perfil));
                    myCommand.Parameters.AddWithValue("@ImpExp", ValorParam(vImpExp));
                    myCommand.Parameters.AddWithValue("@IDProc", ValorParam(Processo));
                    myCommand.Parameters.AddWithValue("@Classe", ValorParam(vClasse));
                    myCommand.Parameters.AddWithValue("@IDreg", ValorParam(vIDLog));
                    SqlDataReader readerBd = myCommand.ExecuteReader();

                    if (readerBd.HasRows)
                    {
                        // The first row is read before the loop so its IDProc can build the single
                        // RetailOc used for all rows. The do-while then handles that row and every
                        // further one.
                        readerBd.Read();

                        string retailProcesso = readerBd.GetValue(4).ToString();
                        RetailOc clsRtl;

                        clsRtl = new RetailOc(Manual, retailProcesso, Depurar, vImpExp);

                        // A missing configuration is only logged, and processing continues with
                        // whatever RetailOc holds.
                        result = LerConfigRetail(clsRtl);

                        if (!result)
                        {
                            clsLog.Escrever("Result = false (LerConfigRetail) :: BridetiaConnectDriver.IntFichDadosERP");
                        }

                        do
                        {
                            vClasse = readerBd.GetValue(0).ToString();
                            wsStatus = (int)readerBd.GetSqlInt32(1);
                            fileResp = readerBd.GetValue(2).ToString();
                            logID = readerBd.GetValue(3).ToString();
                            respPag = (int)readerBd.GetSqlInt32(5);

                            // A status of 400 or above fails, except that exactly 404 is turned
                            // back into success further down. A row below 400 with no file keeps
                            // the result of the previous step.
                            if (wsStatus < 400)
                            {
                                if (!string.IsNullOrEmpty(fileResp))
                                {

                                    if (Depurar)
                                    {
                                        clsLog.Escrever("Ficheiro : " + fileResp + " Classe " + vClasse + " :: BridetiaConnectDriver.IntFichDadosERP");
                                    }

                                    result = clsRtl.LerFicheiro(fileResp, vClasse);

                                    if (!result)
                                    {
                                        clsLog.Escrever("Result = false (Retail.LerFicheiro) :: BridetiaConnectDriver.IntFichDadosERP");
                                    }

                                    // A file RetailOc cannot read stops the loop before this row
                                    // is marked verified, so this row and all later ones stay
                                    // pending. Terminar still runs afterwards.
                                    if (!result)
                                        break;   
                                }
                            }
                            else
                            {
                                result = false;
                            }

                            if (Depurar)
                            {
                                clsLog.Escrever("ID: " + logID + " Resposta: " + result + " Ficheiro resposta: " + fileResp +
                                    " :: BridetiaConnectDriver.IntFichDadosERP");
                                }
 
                            // Errors recorded by RetailOc are carried into this instance's Erro,
                            // which also blocks the final FILE log row.
                            if (clsRtl.Erro)
                            {
                                Erro = true;
                            }

                            if(wsStatus == 404)
                            {
                                result = true;
                            }

                            // Order header classes write clsRtl.ackID into both their own 'id'
                            // parameter and that of clientesNovos; EncLinhas writes only its own.
                            // For these classes, the status passed to AtualizaStatusLog is the
                            // outcome of the last parameter update, not of the file read.
                            if (vClasse.Equals("Encomenda") || vClasse.Equals("EncCab"))
                            {
                                result = AtualizaParametroWs("clientesNovos", clsRtl.ackID);
                                result = AtualizaParametroWs(vClasse, clsRtl.ackID);
                            }
                            if (vClasse.Equals("EncLinhas"))
                                result = AtualizaParametroWs(vClasse, clsRtl.ackID);

                            // Cleared per row so an identifier is never applied to a later row
                            // that produced none.
                            clsRtl.ackID = "";

                            if (!result)
                            {
                                clsLog.Escrever("Result = false (AtualizaParametroWs) :: BridetiaConnectDriver.IntFichDadosERP");
                            }

                            result = AtualizaStatusLog(logID, result, respPag);

                            if (!result)
                            {
                                clsLog.Escrever("Result = false (AtualizaStatusLog) :: BridetiaConnectDriver.IntFichDadosERP");
                            }
                        } while (readerBd.Read());
                        
                        // Terminar runs once after all rows. If no error was raised and it leaves
                        // a file path, that file is logged as an ImpExp 4 row already marked
                        // verified.
                        result = clsRtl.Terminar();

                        if(!Erro && !string.IsNullOrEmpty(clsRtl.CaminhoFich))
                            result = RegistaBdLog("FILE", result, clsRtl.CaminhoFich);
                    }
                    else
                        result = true;

                    readerBd.Close();
                    myCommand.Dispose();

                    // Skipped when an exception is thrown above.
                    FecharBd();
                }
                catch (Exception e)
                {
                    clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.IntFichDadosERP");
                    Erro = true;
                }
                return result;
            }
        }//IntFichDadosERP

        /*!
         * <summary>
         *    Insere os dados do último envio Ws SysDif de clientes
         * </summary>
         * <param name="vIDProc">
                        //ID do Processo
         * </param>
         * <param name="vClsDat">
         *    Dados do cliente que acabou de ser processado pelo ERP
         * </param>
         * <returns>
         *    true se inserir sem erros, se der erro devolve false
         * </returns>
         */
        private bool addCliente(string vIDProc, ClienteOc vClsDat)
        {
            bool result = false;
            string queryStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.addCliente");
                Erro = true;
                return false;
            }

            // Stored-procedure insert of one client under a process ID. vIDProc and codigo are
            // strings placed in BigInt parameters and converted when the command runs, so a
            // non-numeric value throws into the catch and returns false.
            queryStr = "SPInsWsClientes";

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp2);
                myCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlParameter vIDProc2 = new SqlParameter("@PrIDProc", System.Data.SqlDbType.BigInt);
                vIDProc2.Direction = System.Data.ParameterDirection.Input;
                vIDProc2.Value = vIDProc;

                SqlParameter vIDCliente = new SqlParameter("@Prcodigo", System.Data.SqlDbType.BigInt);
                vIDCliente.Direction = System.Data.ParameterDirection.Input;
                vIDCliente.Value = vClsDat.codigo;

                // Each text parameter has a declared VarChar size, and longer values are cut to
                // that size when sent.
                SqlParameter vClienteNome = new SqlParameter("@Cmnome", System.Data.SqlDbType.VarChar, 100);
                vClienteNome.Direction = System.Data.ParameterDirection.Input;
                vClienteNome.Value = vClsDat.nome;

                SqlParameter vMorada = new SqlParameter("@Cmmorada", System.Data.SqlDbType.VarChar, 130);
                vMorada.Direction = System.Data.ParameterDirection.Input;
                vMorada.Value = vClsDat.morada;

                SqlParameter vMorada2 = new SqlParameter("@Cmmorada2", System.Data.SqlDbType.VarChar, 130);
                vMorada2.Direction = System.Data.ParameterDirection.Input;
                vMorada2.Value = vClsDat.morada2;

                SqlParameter vLocalidade = new SqlParameter("@Cmlocalidade", System.Data.SqlDbType.VarChar, 130);
                vLocalidade.Direction = System.Data.ParameterDirection.Input;
                vLocalidade.Value = vClsDat.localidade;

                SqlParameter vCodPostal = new SqlParameter("@Cmcodpostal", System.Data.SqlDbType.VarChar, 20);
                vCodPostal.Direction = System.Data.ParameterDirection.Input;
                vCodPostal.Value = vClsDat.codpostal;

                SqlParameter vNif = new SqlParameter("@Cmnif", System.Data.SqlDbType.VarChar, 40);
                vNif.Direction = System.Data.ParameterDirection.Input;
                vNif.Value = vClsDat.nif;

                SqlParameter vTelefone = new SqlParameter("@Cmtelefone", System.Data.SqlDbType.VarChar, 40);
                vTelefone.Direction = System.Data.ParameterDirection.Input;
                vTelefone.Value = vClsDat.telefone;

                SqlParameter vTelemovel = new SqlParameter("@Cmtelemovel", System.Data.SqlDbType.VarChar, 40);
                vTelemovel.Direction = System.Data.ParameterDirection.Input;
                vTelemovel.Value = vClsDat.telemovel;

                SqlParameter vFax = new SqlParameter("@Cmfax", System.Data.SqlDbType.VarChar, 40);
                vFax.Direction = System.Data.ParameterDirection.Input;
                vFax.Value = vClsDat.fax;

                SqlParameter vEmail = new SqlParameter("@Cmemail", System.Data.SqlDbType.VarChar, 100);
                vEmail.Direction = System.Data.ParameterDirection.Input;
                vEmail.Value = vClsDat.email;

                myCommand.Parameters.Add(vIDProc2);
                myCommand.Parameters.Add(vIDCliente);
                myCommand.Parameters.Add(vClienteNome);
                myCommand.Parameters.Add(vMorada);

                myCommand.Parameters.Add(vMorada2);

                myCommand.Parameters.Add(vLocalidade);

                myCommand.Parameters.Add(vCodPostal);

                myCommand.Parameters.Add(vNif);

                myCommand.Parameters.Add(vTelefone);

                myCommand.Parameters.Add(vTelemovel);

                myCommand.Parameters.Add(vFax);

                myCommand.Parameters.Add(vEmail);

                myCommand.ExecuteNonQuery();

                myCommand.Dispose();

                result = true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.addCliente");
                Erro = true;
            }

            return result;
        }

        /*!
         * <summary>
         *    Insere os dados do último envio Ws SysDif de encomendas
         * </summary>
         * <param name="vIDProc">
                        //ID do Processo
         * </param>
         * <param name="vClsDat">
         *    Dados do cliente que acabou de ser processado pelo ERP
         * </param>
         * <returns>
         *    true se inserir sem erros, se der erro devolve false
         * </returns>
         */
        private bool addEncCb(string vIDProc, DocumentoOcc vClsDat)
        {
            bool result = false;
            string queryStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.addEncCb");
                Erro = true;
                return false;
            }

            // Inserts one order header under a process ID. numdoc and cliente go into BigInt
            // parameters and datadoc into a DateTime parameter, all converted when the command
            // runs.
            queryStr = "SPInsWsEncCab";

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp2);
                myCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlParameter PrIDProc = new SqlParameter("@PrIDProc", System.Data.SqlDbType.BigInt);
                PrIDProc.Direction = System.Data.ParameterDirection.Input;
                PrIDProc.Value = vIDProc;

                SqlParameter Prnumdoc = new SqlParameter("@Prnumdoc", System.Data.SqlDbType.BigInt);
                Prnumdoc.Direction = System.Data.ParameterDirection.Input;
                Prnumdoc.Value = vClsDat.numdoc;

                SqlParameter Cmcliente = new SqlParameter("@Cmcliente", System.Data.SqlDbType.BigInt);
                Cmcliente.Direction = System.Data.ParameterDirection.Input;
                Cmcliente.Value = vClsDat.cliente;

                SqlParameter Cmdatadoc = new SqlParameter("@Cmdatadoc", System.Data.SqlDbType.DateTime);
                Cmdatadoc.Direction = System.Data.ParameterDirection.Input;
                Cmdatadoc.Value = vClsDat.datadoc;

                SqlParameter Cmnome = new SqlParameter("@Cmnome", System.Data.SqlDbType.VarChar, 100);
                Cmnome.Direction = System.Data.ParameterDirection.Input;
                Cmnome.Value = vClsDat.nome;

                SqlParameter Cmnif = new SqlParameter("@Cmnif", System.Data.SqlDbType.VarChar, 40);
                Cmnif.Direction = System.Data.ParameterDirection.Input;
                Cmnif.Value = vClsDat.nif;

                SqlParameter Cmmorada = new SqlParameter("@Cmmorada", System.Data.SqlDbType.VarChar, 130);
                Cmmorada.Direction = System.Data.ParameterDirection.Input;
                Cmmorada.Value = vClsDat.morada;

                SqlParameter Cmmorada2 = new SqlParameter("@Cmmorada2", System.Data.SqlDbType.VarChar, 130);
                Cmmorada2.Direction = System.Data.ParameterDirection.Input;
                Cmmorada2.Value = vClsDat.morada2;

                SqlParameter Cmlocalidade = new SqlParameter("@Cmlocalidade", System.Data.SqlDbType.VarChar, 130);
                Cmlocalidade.Direction = System.Data.ParameterDirection.Input;
                Cmlocalidade.Value = vClsDat.localidade;

                SqlParameter Cmcodpostal = new SqlParameter("@Cmcodpostal", System.Data.SqlDbType.VarChar, 20);
                Cmcodpostal.Direction = System.Data.ParameterDirection.Input;
                Cmcodpostal.Value = vClsDat.codpostal;

                SqlParameter Cmentregamone = new SqlParameter("@Cmentregamone", System.Data.SqlDbType.VarChar, 100);
                Cmentregamone.Direction = System.Data.ParameterDirection.Input;
                Cmentregamone.Value = vClsDat.entregamone;

                SqlParameter Cmentregamor = new SqlParameter("@Cmentregamor", System.Data.SqlDbType.VarChar, 130);
                Cmentregamor.Direction = System.Data.ParameterDirection.Input;
                Cmentregamor.Value = vClsDat.entregamor;

                SqlParameter Cmentregamor2 = new SqlParameter("@Cmentregamor2", System.Data.SqlDbType.VarChar, 130);
                Cmentregamor2.Direction = System.Data.ParameterDirection.Input;
                Cmentregamor2.Value = vClsDat.entregamor2;

                SqlParameter Cmentregaloc = new SqlParameter("@Cmentregaloc", System.Data.SqlDbType.VarChar, 130);
                Cmentregaloc.Direction = System.Data.ParameterDirection.Input;
                Cmentregaloc.Value = vClsDat.entregaloc;

                SqlParameter Cmentregacp = new SqlParameter("@Cmentregacp", System.Data.SqlDbType.VarChar, 20);
                Cmentregacp.Direction = System.Data.ParameterDirection.Input;
                Cmentregacp.Value = vClsDat.entregacp;

                // Empty money strings are replaced by "0" on the passed object itself, because an
                // empty string cannot be converted to Money. The caller sees "0" afterwards.
                if (vClsDat.totaliliq.Equals(""))
                    vClsDat.totaliliq = "0";

                SqlParameter Cmtotaliliq = new SqlParameter("@Cmtotaliliq", System.Data.SqlDbType.Money);
                Cmtotaliliq.Direction = System.Data.ParameterDirection.Input;
                Cmtotaliliq.Value = vClsDat.totaliliq;

                if (vClsDat.totaliva.Equals(""))
                    vClsDat.totaliva = "0";

                SqlParameter Cmtotaliva = new SqlParameter("@Cmtotaliva", System.Data.SqlDbType.Money);
                Cmtotaliva.Direction = System.Data.ParameterDirection.Input;
                Cmtotaliva.Value = vClsDat.totaliva;

                if (vClsDat.total.Equals(""))
                    vClsDat.total = "0";

                SqlParameter Cmtotal = new SqlParameter("@Cmtotal", System.Data.SqlDbType.Money);
                Cmtotal.Direction = System.Data.ParameterDirection.Input;
                Cmtotal.Value = vClsDat.total;

                if (vClsDat.totaltrans.Equals(""))
                    vClsDat.totaltrans = "0";

                SqlParameter Cmtotaltrans = new SqlParameter("@Cmtotaltrans", System.Data.SqlDbType.Money);
                Cmtotaltrans.Direction = System.Data.ParameterDirection.Input;
                Cmtotaltrans.Value = vClsDat.totaltrans;

                SqlParameter Cmpayment_method = new SqlParameter("@Cmpayment_method", System.Data.SqlDbType.VarChar, 130);
                Cmpayment_method.Direction = System.Data.ParameterDirection.Input;
                Cmpayment_method.Value = vClsDat.payment_method;

                SqlParameter Cmshipping_method = new SqlParameter("@Cmshipping_method", System.Data.SqlDbType.VarChar, 130);
                Cmshipping_method.Direction = System.Data.ParameterDirection.Input;
                Cmshipping_method.Value = vClsDat.shipping_method;

                // The comment goes as NText, with no declared size limit.
                SqlParameter Cmcomment = new SqlParameter("@Cmcomment", System.Data.SqlDbType.NText);
                Cmcomment.Direction = System.Data.ParameterDirection.Input;
                Cmcomment.Value = vClsDat.comment;

                myCommand.Parameters.Add(PrIDProc);
                myCommand.Parameters.Add(Prnumdoc);
                myCommand.Parameters.Add(Cmcliente);
                myCommand.Parameters.Add(Cmdatadoc);
                myCommand.Parameters.Add(Cmnome);
                myCommand.Parameters.Add(Cmnif);
                myCommand.Parameters.Add(Cmmorada);
                myCommand.Parameters.Add(Cmmorada2);
                myCommand.Parameters.Add(Cmlocalidade);
                myCommand.Parameters.Add(Cmcodpostal);
                myCommand.Parameters.Add(Cmentregamone);
                myCommand.Parameters.Add(Cmentregamor);
                myCommand.Parameters.Add(Cmentregamor2);
                myCommand.Parameters.Add(Cmentregaloc);
                myCommand.Parameters.Add(Cmentregacp);
                myCommand.Parameters.Add(Cmtotaliliq);
                myCommand.Parameters.Add(Cmtotaliva);
                myCommand.Parameters.Add(Cmtotal);
                myCommand.Parameters.Add(Cmtotaltrans);
                myCommand.Parameters.Add(Cmpayment_method);
                myCommand.Parameters.Add(Cmshipping_method);
                myCommand.Parameters.Add(Cmcomment);
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();

                result = true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.addEncCb");
                Erro = true;
            }

            return result;
        }

        /*!
         * <summary>
         *    Insere os dados do último envio Ws SysDif de encomendas
         * </summary>
         * <param name="vIDProc">
                        //ID do Processo
         * </param>
         * <param name="vClsDat">
         *    Dados do cliente que acabou de ser processado pelo ERP
         * </param>
         * <returns>
         *    true se inserir sem erros, se der erro devolve false
         * </returns>
         */
        private bool addEncLn(string vIDProc, DocumentoOcc vClsDat)
        {
            bool result = false;
            string queryStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.addEncLn");
                Erro = true;
                return false;
            }

            // Inserts one order line keyed by the line ID, carrying the header's numdoc so the
            // line refers to its order.
            queryStr = "SPInsWsEncLn";

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp2);
                myCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlParameter PrIDProc = new SqlParameter("@PrIDProc", System.Data.SqlDbType.BigInt);
                PrIDProc.Direction = System.Data.ParameterDirection.Input;
                PrIDProc.Value = vIDProc;

                SqlParameter PrIdlinha = new SqlParameter("@PrIdlinha", System.Data.SqlDbType.BigInt);
                PrIdlinha.Direction = System.Data.ParameterDirection.Input;
                PrIdlinha.Value = vClsDat.linha.Idlinha;

                SqlParameter Cmnumdoc = new SqlParameter("@Cmnumdoc", System.Data.SqlDbType.BigInt);
                Cmnumdoc.Direction = System.Data.ParameterDirection.Input;
                Cmnumdoc.Value = vClsDat.numdoc;

                SqlParameter Cmcodigoart = new SqlParameter("@Cmcodigoart", System.Data.SqlDbType.VarChar, 70);
                Cmcodigoart.Direction = System.Data.ParameterDirection.Input;
                Cmcodigoart.Value = vClsDat.linha.codigoart;

                SqlParameter Cmdescricao = new SqlParameter("@Cmdescricao", System.Data.SqlDbType.VarChar, 255);
                Cmdescricao.Direction = System.Data.ParameterDirection.Input;
                Cmdescricao.Value = vClsDat.linha.descricao;

                // An empty quantity defaults to "1", while empty price, total and tax default to
                // "0". These defaults are written back to the caller's line object.
                if (vClsDat.linha.quantidade.Equals(""))
                    vClsDat.linha.quantidade = "1";

                SqlParameter Cmquantidade = new SqlParameter("@Cmquantidade", System.Data.SqlDbType.Money);
                Cmquantidade.Direction = System.Data.ParameterDirection.Input;
                Cmquantidade.Value = vClsDat.linha.quantidade;

                if (vClsDat.linha.preco.Equals(""))
                    vClsDat.linha.preco = "0";

                SqlParameter Cmpreco = new SqlParameter("@Cmpreco", System.Data.SqlDbType.Money);
                Cmpreco.Direction = System.Data.ParameterDirection.Input;
                Cmpreco.Value = vClsDat.linha.preco;

                if (vClsDat.linha.totalln.Equals(""))
                    vClsDat.linha.totalln = "0";

                SqlParameter Cmtotal = new SqlParameter("@Cmtotal", System.Data.SqlDbType.Money);
                Cmtotal.Direction = System.Data.ParameterDirection.Input;
                Cmtotal.Value = vClsDat.linha.totalln;

                if (vClsDat.linha.imposto.Equals(""))
                    vClsDat.linha.imposto = "0";

                SqlParameter CmImposto = new SqlParameter("@CmImposto", System.Data.SqlDbType.Money);
                CmImposto.Direction = System.Data.ParameterDirection.Input;
                CmImposto.Value = vClsDat.linha.imposto;

                myCommand.Parameters.Add(PrIDProc);
                myCommand.Parameters.Add(PrIdlinha);
                myCommand.Parameters.Add(Cmnumdoc);
                myCommand.Parameters.Add(Cmcodigoart);
                myCommand.Parameters.Add(Cmdescricao);
                myCommand.Parameters.Add(Cmquantidade);
                myCommand.Parameters.Add(Cmpreco);
                myCommand.Parameters.Add(Cmtotal);
                myCommand.Parameters.Add(CmImposto);
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();

                result = true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.addEncLn");
                Erro = true;
            }

            return result;
        }

        /*!
         * <summary>
         *    Insere os dados do último envio Ws SysDif de encomendas
         * </summary>
         * <param name="vIDProc">
                        //ID do Processo
         * </param>
         * <param name="vClsDat">
         *    Dados do cliente que acabou de ser processado pelo ERP
         * </param>
         * <returns>
         *    true se inserir sem erros, se der erro devolve false
         * </returns>
         */
        private bool addEncLnOpc(string vIDProc, DocumentoOcc vClsDat)
        {
            bool result = false;
            string queryStr;

            if (mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.addEncLnOpc");
                Erro = true;
                return false;
            }

            // Inserts one line option. @PrIdlinha takes the option's own IdOpcao and @CmIdlnProd
            // takes the product line it belongs to, so the option row refers back to the line
            // inserted by addEncLn.
            queryStr = "SPInsWsEncLnOpc";

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp2);
                myCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlParameter PrIDProc = new SqlParameter("@PrIDProc", System.Data.SqlDbType.BigInt);
                PrIDProc.Direction = System.Data.ParameterDirection.Input;
                PrIDProc.Value = vIDProc;

                SqlParameter PrIdlinha = new SqlParameter("@PrIdlinha", System.Data.SqlDbType.BigInt);
                PrIdlinha.Direction = System.Data.ParameterDirection.Input;
                PrIdlinha.Value = vClsDat.opcao.IdOpcao;

                SqlParameter CmIdlnProd = new SqlParameter("@CmIdlnProd", System.Data.SqlDbType.BigInt);
                CmIdlnProd.Direction = System.Data.ParameterDirection.Input;
                CmIdlnProd.Value = vClsDat.linha.Idlinha;

                SqlParameter Cmnumdoc = new SqlParameter("@Cmnumdoc", System.Data.SqlDbType.BigInt);
                Cmnumdoc.Direction = System.Data.ParameterDirection.Input;
                Cmnumdoc.Value = vClsDat.numdoc;

                SqlParameter CmnomeOp = new SqlParameter("@CmnomeOp", System.Data.SqlDbType.VarChar, 255);
                CmnomeOp.Direction = System.Data.ParameterDirection.Input;
                CmnomeOp.Value = vClsDat.opcao.nomeOp;

                SqlParameter CmvalorOp = new SqlParameter("@CmvalorOp", System.Data.SqlDbType.VarChar, 255);
                CmvalorOp.Direction = System.Data.ParameterDirection.Input;
                CmvalorOp.Value = vClsDat.opcao.valorOp;

                SqlParameter CmIdOpcValor = new SqlParameter("@CmIdOpcValor", System.Data.SqlDbType.BigInt);
                CmIdOpcValor.Direction = System.Data.ParameterDirection.Input;
                CmIdOpcValor.Value = vClsDat.opcao.IdOpcValor;

                SqlParameter CmIdOpc = new SqlParameter("@CmIdOpc", System.Data.SqlDbType.BigInt);
                CmIdOpc.Direction = System.Data.ParameterDirection.Input;
                CmIdOpc.Value = vClsDat.opcao.IdOpc;

                myCommand.Parameters.Add(PrIDProc);
                myCommand.Parameters.Add(PrIdlinha);
                myCommand.Parameters.Add(CmIdlnProd);
                myCommand.Parameters.Add(Cmnumdoc);
                myCommand.Parameters.Add(CmnomeOp);
                myCommand.Parameters.Add(CmvalorOp);
                myCommand.Parameters.Add(CmIdOpcValor);
                myCommand.Parameters.Add(CmIdOpc);
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();

                result = true;
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.addEncLnOpc");
                Erro = true;
            }

            return result;
        }//addEncLnOpc


        // conversão Xml para tabmc


        /*!
         * <summary>
         *    Ler configurações da base dados e passar para a classe Organico prencher o parametros default
         * </summary>
         * <returns>
         * true se atualizar sem erros, se der erro devolve false
         * </returns>
         */
        private bool LerConfigGco()
        {
            bool result = false;
            string queryStr;

            if(mAberto != 1)
            {
                clsLog.Escrever("Base dados driver fechada :: BridetiaConnectDriver.LerConfigGco");
                Erro = true;
                return false;
            }

            // Principal is initialised with Config.ClienteFinal before defaults are loaded. Each
            // TabErpCampos code/value pair then goes to Principal.setValorDef, and the method
            // returns true only if at least one row was found.
            Principal.inicializar(Config.ClienteFinal);

            queryStr = "SELECT Codigo, ValorTxt FROM dbo.TabErpCampos " +
                " WHERE (Perfil = @Perfil) AND (Erp = @Erp) ";

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.LerConfigGco");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp2);
                myCommand.Parameters.AddWithValue("@Perfil", ValorParam(Config.Perfil));
                myCommand.Parameters.AddWithValue("@Erp", ValorParam(Config.ErpTipo));
                SqlDataReader readerConf = myCommand.ExecuteReader();

                if (readerConf.HasRows)
                {
                    while (readerConf.Read())
                    {
                        string eCodigo = readerConf.GetValue(0).ToString();
                        string eValor = readerConf.GetValue(1).ToString();

                        Principal.setValorDef(eCodigo, eValor);

                        result = true;
                    }
                }

                readerConf.Close();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.LerConfigGco");
                Erro = true;
            }

            return result;
        }


        /*!
         * <summary>
         *    Atualizar a base dados com os dados processados
         * </summary>
         * <param name="fileName">
                        //nome do ficheiro a processar
         * </param>
         * <param name="vIDreg">
                        //ID do registo no Log.TabLog
         * </param>
         * <returns>
         *    true se atualizar sem erros, se der erro devolve false
         * </returns>
         */
        private bool ReadXmlClie(string fileName, string vIDreg)
        {
            // With Config.ClienteFinal set, the file is not read at all and success is reported.
            if (Config.ClienteFinal)
                return true;

            try
            {
                // Fixed sequence before any data: load defaults, check mandatory settings, log in
                // to the API, then check integrity. Once the login has succeeded, every exit path
                // calls Principal.TerminarAPI.
                if (!LerConfigGco())
                {
                    clsLog.Escrever(Principal.UltimoErro + " :: BridetiaConnectDriver.LerConfigGco");
                    Erro = true;
                    return false;
                }

                if (!Principal.configuracoes())
                {
                    clsLog.Escrever(Principal.UltimoErro + " (configuração obrigatória) :: ZaldaLin.configuracoes");
                    Erro = true;
                    return false;
                }

                // Config.APIAno goes through Convert.ToInt16, so a non-numeric or out-of-range
                // year throws into the catch.
                if (!Principal.LoginAPI(Config.Servidor, Config.APIUser, Config.APIChave,
                                       Config.APIEmpresa, Convert.ToInt16(Config.APIAno)))
                {
                    // Login incorrecto
                    clsLog.Escrever(Principal.UltimoErro + " Login na API :: ZaldaLin.LoginAPI");
                    Erro = true;
                    return false;
                }

                if (!Principal.configuracoesOk())
                {
                    clsLog.Escrever(Principal.UltimoErro + " (integridade) :: ZaldaLin.configuracoesOk");
                    Erro = true;
                    Principal.TerminarAPI();
                    return false;
                }

                ClienteGco clsGco = new ClienteGco(Config.ClienteNumSeq);

                ClienteOc clsApc = new ClienteOc();

                XDocument doc = XDocument.Load(fileName);

                // Expected layout: the root holds one element per client, and each client holds
                // its fields. Fields are fed to clsApc in document order, and the client is saved
                // when its "status" field is reached, so fields placed after "status" are not part
                // of that save.
                foreach (XElement root in doc.Root.Elements())
                {
                    foreach (XElement root2 in root.Elements())
                    {
                        clsApc.setValor(root2.Name.ToString(), root2.Value);

                        if (root2.Name.ToString().Equals("status"))
                        {
                            // The mapping does not follow names one to one: Localidade takes
                            // morada2, CodigoPostalNum takes codpostal, CodigoPostalLoc takes
                            // localidade, and Observacoes takes telemovel.
                            clsGco.CodigoCliente = clsApc.codigo;
                            clsGco.Nome = clsApc.nome;
                            clsGco.Morada = clsApc.morada;
                            clsGco.Localidade = clsApc.morada2;
                            clsGco.CodigoPostalNum = clsApc.codpostal;
                            clsGco.CodigoPostalLoc = clsApc.localidade;
                            clsGco.NumeroContribuinte = clsApc.nif;
                            clsGco.Telefone = clsApc.telefone;
                            clsGco.Observacoes = clsApc.telemovel;
                            clsGco.Fax = clsApc.fax;
                            clsGco.EMail = clsApc.email;

                            // podeGuardar returns 0 to abort the whole file, 2 to log and skip
                            // this client, and 1 to save it. Guardar then uses 0 to abort and 2 to
                            // log while carrying on.
                            byte podeGuardar = clsGco.podeGuardar();

                            if (podeGuardar == 0)
                            {
                                clsLog.Escrever(clsGco.UltimoErro + " (validação) :: ZaldaLin.podeGuardar");
                                Erro = true;
                                Principal.TerminarAPI();
                                return false;
                            }

                            if (podeGuardar == 2)
                            {
                                clsLog.Escrever(clsGco.UltimoErro + " :: ZaldaLin.podeGuardar");
                            }

                            if (podeGuardar == 1)
                            {
                                podeGuardar = clsGco.Guardar();

                                if (podeGuardar == 0)
                                {
                                    clsLog.Escrever(Principal.UltimoErro + " :: ZaldaLin.Guardar");
                                    clsLog.Escrever("Result = false (ZaldaLin.Guardar) :: BridetiaConnectDriver.ReadXmlClie");
                                    Erro = true;
                                    Principal.TerminarAPI();
                                    return false;
                                }

                                if (podeGuardar == 2)
                                {
                                    clsLog.Escrever(Principal.UltimoErro + " :: ZaldaLin.Guardar");
                                }

                                // Properties are reset after a save so the next client starts
                                // empty. ackID keeps the code of the last client saved.
                                clsGco.iniPropriedades();

                                ackID = clsApc.codigo;
                            }
                        }
                    }
                }
                Principal.TerminarAPI();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.ReadXmlClie");
                Erro = true;
                Principal.TerminarAPI();
                return false;
            }

            return true;
        }//ReadXmlClie


        /*!
         * <summary>
         *    Obter dados de um ficheiro em formato XML e passar dados para a classe Organico
         * </summary>
         * <param name="fileName">
                        //nome do ficheiro a processar
         * </param>
         * <param name="vIDreg">
                        //ID do registo no Log.TabLog
         * </param>
         * <returns>
         *    leitura do ficheiro XML come sucesso
         * </returns>
         */
        private bool ReadXmlEnc(string fileName, string vIDreg)
        {
            byte resultTmp = 0;
            bool inicializado = false;
            bool criaAWr = false;
            bool linhaPorc = false;

            try
            {
                // An empty DefTipoLancamento is treated as Principal not yet being configured. In
                // that case defaults and mandatory settings are loaded now and integrity is
                // checked after login; otherwise only the login is repeated.
                if (string.IsNullOrEmpty(Principal.DefTipoLancamento))
                {
                    inicializado = true;

                    if (!LerConfigGco())
                    {
                        clsLog.Escrever(Principal.UltimoErro + " :: BridetiaConnectDriver.LerConfigGco");
                        Erro = true;
                        return false;
                    }


                    if (!Principal.configuracoes())
                    {
                        clsLog.Escrever(Principal.UltimoErro + " (configuração obrigatória) :: ZaldaLin.configuracoes");
                        Erro = true;
                        return false;
                    }
                }

                if (!Principal.LoginAPI(Config.Servidor, Config.APIUser, Config.APIChave,
                                       Config.APIEmpresa, Convert.ToInt16(Config.APIAno)))
                {
                    // Login incorrecto
                    clsLog.Escrever(Principal.UltimoErro + " Login na API :: ZaldaLin.LoginAPI");
                    Erro = true;
                    return false;
                }

                if (inicializado)
                {
                    if (!Principal.configuracoesOk())
                    {
                        clsLog.Escrever(Principal.UltimoErro + " (integridade) :: ZaldaLin.configuracoesOk");
                        Erro = true;
                        Principal.TerminarAPI();
                        return false;
                    }
                }

                Encomenda clsGco = new Encomenda();

                DocumentoOcc clsApc = new DocumentoOcc();

                XDocument doc = XDocument.Load(fileName);

                // Layout: the root holds one element per order, whose children are header fields.
                // A header field may hold line fields, which may hold option fields.
                // "currency_code" closes the header, "reward" closes a line's fields, and "type"
                // closes an option.
                foreach (XElement root in doc.Root.Elements())
                {
                    foreach (XElement root2 in root.Elements())
                    {
                        clsApc.setValor(root2.Name.ToString(), root2.Value);

                        // Reaching currency_code saves the header, so every header field must come
                        // before it. The pending-line and header-saved flags restart here for each
                        // order.
                        if (root2.Name.ToString().Equals("currency_code"))
                        {
                            linhaPorc = false;
                            criaAWr = false;

                            decimal vTest = 0;
                            bool vConv;

                            // Amounts are parsed with the current culture after '.' is turned into
                            // ','. Under a comma-decimal culture, "12.345" becomes "12,345",
                            // parses as 12.345 and is rounded away from zero to 12.35. Only the
                            // total is rounded, and a failed parse keeps the original text.
                            vConv = decimal.TryParse(clsApc.total.Replace(".", ","), out vTest);
                            if(vConv)
                            {
                                vTest = Math.Round(vTest, 2, MidpointRounding.AwayFromZero);
                                clsApc.total = vTest.ToString();
                                clsApc.totalDec = vTest;
                            }

                            vTest = 0;
                            vConv = decimal.TryParse(clsApc.totaltrans.Replace(".", ","), out vTest);
                            if (vConv)
                            {
                                clsApc.totaltrans = vTest.ToString();
                                clsApc.totaltransDec = vTest;
                            }

                            vTest = 0;
                            vConv = decimal.TryParse(clsApc.totaliva.Replace(".", ","), out vTest);
                            if (vConv)
                            {
                                clsApc.totaliva = vTest.ToString();
                            }

                            vTest = 0;
                            vConv = decimal.TryParse(clsApc.totaliliq.Replace(".", ","), out vTest);
                            if (vConv)
                            {
                                clsApc.totaliliq = vTest.ToString();
                            }

                            clsGco.CabReferenciaCliente = clsApc.numdoc;                        //CabReferenciaCliente
                            clsGco.CabDataDocumento = clsApc.datadoc;                        //CabDataDocumento
                            clsGco.CabCodigoCliente = clsApc.cliente;                        //CabCodigoCliente
                            clsGco.CabClienteNome = clsApc.nome;                        //CabClienteNome
                            clsGco.CabClienteNif = clsApc.nif;                        //CabClienteNif
                            clsGco.CabClienteMail = clsApc.email;                        //CabClienteMail
                            clsGco.CabClienteMorada = clsApc.morada;                        //CabClienteMorada
                            clsGco.CabClienteLocalidade = clsApc.morada2;                        //CabClienteLocalidade
                            clsGco.CabCodigoPostalLoc = clsApc.localidade;                        //CabCodigoPostalLoc
                            clsGco.CabCodigoPostalNum = clsApc.codpostal;                        //CabCodigoPostalNum
                            clsGco.CabObservacoes = clsApc.comment;                        //CabObservacoes
                            clsGco.CabCampoVariavel1 = clsApc.payment_method;                        //CabCampoVariavel1
                            clsGco.CabCampoVariavel2 = clsApc.shipping_method;                        //CabCampoVariavel2
                            clsGco.CabCampoVariavel3 = clsApc.entregamone;                        //CabCampoVariavel3
                            clsGco.CabLocalDescargaMorada = clsApc.entregamor;
                            clsGco.CabLocalDescargaLocalidade = clsApc.entregamor2;
                            clsGco.CabLocalDescargaCodigoPostalLoc = clsApc.entregaloc;
                            clsGco.CabLocalDescargaCodigoPostalNum = clsApc.entregacp;


                            // podeGuardar 0 aborts the file. 2 logs and leaves criaAWr false, so
                            // no lines are written for this order. 1 saves the header, and only a
                            // GuardarCab result of 1 allows lines.
                            resultTmp = clsGco.podeGuardar();

                            if (resultTmp == 0)
                            {
                                clsLog.Escrever(clsGco.UltimoErro + " (validação) :: ZaldaLin.Encomenda.podeGuardar");
                                Erro = true;
                                Principal.TerminarAPI();
                                return false;
                            }

                            if (resultTmp == 2)
                            {
                                clsLog.Escrever(clsGco.UltimoErro + " :: ZaldaLin.Encomenda.podeGuardar");
                            }

                            if (resultTmp == 1)
                            {
                                resultTmp = clsGco.GuardarCab();

                                if (resultTmp == 0)
                                {
                                    clsLog.Escrever(clsGco.UltimoErro + " :: ZaldaLin.Encomenda.Guardar");
                                    clsLog.Escrever("Result = false (ZaldaLin.Guardar) :: BridetiaConnectDriver.ReadXmlEnc");
                                    Erro = true;
                                    Principal.TerminarAPI();
                                    return false;
                                }

                                if (resultTmp == 2)
                                {
                                    clsLog.Escrever(clsGco.UltimoErro + " :: ZaldaLin.Encomenda.Guardar");
                                }
                                else if (resultTmp == 1)
                                    criaAWr = true;
                                
                                ackID = clsApc.numdoc;

                                // A positive shipping amount becomes a line for
                                // Principal.DefArtigoPortes, with quantity 1 and the shipping
                                // total as unit price, written right after the header.
                                if (clsApc.totaltransDec > 0 && criaAWr)
                                {
                                    clsGco.LnCodigoArtigo = Principal.DefArtigoPortes;
                                    clsGco.LnQuantidade = 1;
                                    clsGco.LnPrecoUnitario = clsApc.totaltransDec;

                                    resultTmp = clsGco.podeGuardarLn();

                                    if (resultTmp == 0)
                                    {
                                        clsLog.Escrever(clsGco.UltimoErro + " (validação) :: ZaldaLin.Encomenda.podeGuardarLn");
                                        Erro = true;
                                        Principal.TerminarAPI();
                                        return false;
                                    }
                                    resultTmp = clsGco.GuardarLnh();

                                    if (resultTmp == 0)
                                    {
                                        clsLog.Escrever(clsGco.UltimoErro + " :: ZaldaLin.Encomenda.GuardarLnh");
                                        Erro = true;
                                        Principal.TerminarAPI();
                                        return false;
                                    }
                                }
                            }
                        }

                        foreach (XElement root3 in root2.Elements())
                        {
                            clsApc.setValorLn(root3.Name.ToString(), root3.Value);

                            // A "reward" element ends a product line's fields. Its amounts are
                            // normalised the same way (quantity as double, nothing rounded), and
                            // the line is only marked pending in linhaPorc rather than written at
                            // once.
                            if (root3.Name.ToString().Equals("reward") && criaAWr)
                            {
                                decimal vTest = 0;
                                bool vConv;

                                vConv = decimal.TryParse(clsApc.linha.totalln.Replace(".", ","), out vTest);
                                if (vConv)
                                {
                                    clsApc.linha.totalln = vTest.ToString();
                                    clsApc.linha.totallnDec = vTest;
                                }

                                vTest = 0;
                                double vTestDbl = 0;
                                vConv = double.TryParse(clsApc.linha.quantidade.Replace(".", ","), out vTestDbl);
                                if (vConv)
                                {
                                    clsApc.linha.quantidade = vTestDbl.ToString();
                                    clsApc.linha.quantidadeDbl = vTestDbl;
                                }

                                vTest = 0;
                                vConv = decimal.TryParse(clsApc.linha.preco.Replace(".", ","), out vTest);
                                if (vConv)
                                {
                                    clsApc.linha.preco = vTest.ToString();
                                    clsApc.linha.precoDec = vTest;
                                }

                                linhaPorc = true;

                            }

                            foreach (XElement root4 in root3.Elements())
                            {
                                clsApc.setValorLnOpc(root4.Name.ToString(), root4.Value);

                                // A "type" option field calls setValorCorTam, which fills the
                                // colour/size data examined below.
                                if (root4.Name.ToString().Equals("type") && criaAWr)
                                {
                                    clsApc.setValorCorTam();
                                }
                            }

                            // The first element after "reward" for which more than one colour/size
                            // attribute is assigned writes the pending line with its colour and
                            // size grid IDs. short.Parse throws on non-numeric IDs, which ends the
                            // file in the catch.
                            if (linhaPorc && !root3.Name.ToString().Equals("reward") && clsApc.cortam.Atribuido > 1)
                            {
                                // criar linha com a cor e numero
                                clsGco.LnCodigoArtigo = clsApc.linha.codigoart;
                                clsGco.LnQuantidade = clsApc.linha.quantidadeDbl;
                                clsGco.LnPrecoUnitario = clsApc.linha.precoDec;
                                clsGco.LnObservacoes = clsApc.cortam.valorCor + " : " + clsApc.cortam.valorTam;
                                clsGco.LnCorGrelha = short.Parse(clsApc.cortam.IdCor);
                                clsGco.LnCorOpcao = short.Parse(clsApc.cortam.IdCorValor);
                                clsGco.LnCorDescr = clsApc.cortam.valorCor;
                                clsGco.LnTamGrelha = short.Parse(clsApc.cortam.IdTam);
                                clsGco.LnTamOpcao = short.Parse(clsApc.cortam.IdTamValor);
                                clsGco.LnTamDescr = clsApc.cortam.valorTam;
                                resultTmp = clsGco.podeGuardarLn();

                                if (resultTmp == 0)
                                {
                                    clsLog.Escrever(clsGco.UltimoErro + " (validação) :: ZaldaLin.Encomenda.podeGuardarLn");
                                    Erro = true;
                                    Principal.TerminarAPI();
                                    return false;
                                }
                                resultTmp = clsGco.GuardarLnh();

                                if (resultTmp == 0)
                                {
                                    clsLog.Escrever(clsGco.UltimoErro + " :: ZaldaLin.Encomenda.GuardarLnh");
                                    Erro = true;
                                    Principal.TerminarAPI();
                                    return false;
                                }

                                linhaPorc = false;
                            }

                        }

                        // A line still pending after all children of the header element found no
                        // variants, so it is written without colour or size.
                        if (linhaPorc)
                        {
                            // criar linha sem a cor e numero 
                            // nao encontrou variantes (so encontra se na OC existirem variantes)
                            clsGco.LnCodigoArtigo = clsApc.linha.codigoart;
                            clsGco.LnQuantidade = clsApc.linha.quantidadeDbl;
                            clsGco.LnPrecoUnitario = clsApc.linha.precoDec;
                            resultTmp = clsGco.podeGuardarLn();

                            if (resultTmp == 0)
                            {
                                clsLog.Escrever(clsGco.UltimoErro + " (validação) :: ZaldaLin.Encomenda.podeGuardarLn");
                                Erro = true;
                                Principal.TerminarAPI();
                                return false;
                            }
                            resultTmp = clsGco.GuardarLnh();

                            if (resultTmp == 0)
                            {
                                clsLog.Escrever(clsGco.UltimoErro + " :: ZaldaLin.Encomenda.GuardarLnh");
                                Erro = true;
                                Principal.TerminarAPI();
                                return false;
                            }

                            linhaPorc = false;
                        }
                    }

                    // Terminar is called once per order whose header was saved.
                    if (criaAWr)
                    {
                        clsGco.Terminar();
                    }
                }

                // ackID ends as the number of the last order in the file, whether it was saved or
                // not.
                ackID = clsApc.numdoc;

                Principal.TerminarAPI();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.ReadXmlEnc");
                Erro = true;
                Principal.TerminarAPI();
                return false;
            }

            return true;
        }//ReadXmlEnc


        /*!
         * <summary>
         *    Processar um ficheiro em formato XML ou JSON
         * </summary>
         * <param name="vFile">
                        //cominho completo do ficheiro a processar
         * </param>
         * <param name="vClasse">
                        //nome da classe de tabelas (Artigos, Clientes, ...), no caso de valor interno GCO (Encomendas, ...)
         * </param>
         * <param name="vIDreg">
                        //ID do registo no Log.TabLog
         * </param>
         * <returns>
         *    processamento do ficheiro passado como parâmetro, em sucesso dever retornar true
         * </returns>
         */
        private bool LerFicheiro(string vFile, string vClasse, string vIDreg)
        {
            bool result = false;

            try
            {
                // The extension is the last three characters in lower case. Only "xml" files are
                // processed here, and only for the classes "clientesNovos" and "Encomenda". An XML
                // file of any other class leaves result false and fails, while a non-XML file is
                // only logged and counts as success.
                string fileExt = vFile.Substring(vFile.Length - 3);
                fileExt = fileExt.ToLower();

                if (fileExt.Equals("xml"))
                {
                    if (Depurar)
                    {
                        clsLog.Escrever("Classe: " + vClasse + " Formato XML " + vFile + " :: BridetiaConnectDriver.LerFicheiro");
                    }

                    switch (vClasse)
                    {

                        case "clientesNovos":
                            result = ReadXmlClie(vFile, vIDreg);

                            if (!result)
                            {
                                clsLog.Escrever("Result: false (ReadXmlClie) :: BridetiaConnectDriver.LerFicheiro");
                            }
                            break;
                        case "Encomenda":
                            result = ReadXmlEnc(vFile, vIDreg);
                            break;
                    }

                    if (!result)
                    {
                        clsLog.Escrever("Result = false (ReadXml) :: BridetiaConnectDriver.LerFicheiro");
                        return false;
                    }
                }
                else
                {
                    if (Depurar)
                    {
                        clsLog.Escrever("Classe: " + vClasse + " Formato JSON " + vFile + " :: BridetiaConnectDriver.LerFicheiro");
                    }
                }
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.LerFicheiro");
                Erro = true;
                return false;
            }

            return true;
        }//LerFicheiro


        /*!
         * <summary>
         *    Gestão das respostas obtidas em LOG Tabela
         * </summary>
         * <param name="vImpExp">
         *    importar (1) ou exportar (2) dados
         * </param>
         * <param name="vClasse">
         *    nome da classe de tabelas
         * </param>
         * <param name="vIDLog">
         *    se diferente de vazio esta a ser chamado manualmente e codigo passado é do id da tabela
         * </param>
         * <returns>
         *    true se atualizar sem erros, se der erro devolve false
         * </returns>
         */
        private bool IntFichDadosERPxml(string vImpExp, string vClasse, string vIDLog)
        {
            bool result = false;
            int wsStatus = 0;
            string fileResp = "";
            string logID = "0";
            int respPag = 0;
            string queryStr;

            if (mAberto != 1)
            {
                result = inicializar();

                if (!result)
                {
                    clsLog.Escrever("Result = false (inicializar) :: BridetiaConnectDriver.IntFichDadosERPxml");
                    Erro = true;
                    return false;
                }

                result = LerConfigBD();

                if (!result)
                {
                    clsLog.Escrever("Result = false (LerConfigBD) :: BridetiaConnectDriver.IntFichDadosERPxml");
                    Erro = true;
                    return false;
                }
            }

            queryStr = "SELECT  TOP (100) PERCENT Classe, WsResposta, WsFicheiro, IDreg, IDProc, NumPag " +
               " FROM dbo.TabLog WHERE (Perfil = @Perfil) AND (Verificado = 0) AND (ImpExp = @ImpExp)";

            if (!string.IsNullOrEmpty(Processo))
            {
                queryStr = queryStr + " AND (IDProc = @IDProc)";
            }

            if (!vClasse.Equals(""))
            {
                queryStr = queryStr + " AND (Classe = @Classe)";
            }

            queryStr = queryStr + " ORDER BY IDreg";

            if (!string.IsNullOrEmpty(vIDLog))
            {
                queryStr = "SELECT Classe, WsResposta, WsFicheiro, IDreg, IDProc, NumPag FROM dbo.TabLog WHERE (IDreg = @IDreg)";
            }

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.IntFichDadosERPxml");
            }

            inicializarLog(Manual, vImpExp + "a");
            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp);
                myCommand.Parameters.AddWithValue("@Perfil", ValorParam(Config.Perfil));
                myCommand.Parameters.AddWithValue("@ImpExp", ValorParam(vImpExp));
                myCommand.Parameters.AddWithValue("@IDProc", ValorParam(Processo));
                myCommand.Parameters.AddWithValue("@Classe", ValorParam(vClasse));
                myCommand.Parameters.AddWithValue("@IDreg", ValorParam(vIDLog));
                SqlDataReader readerBd = myCommand.ExecuteReader();

                if (readerBd.HasRows)
                {
                    // The first row is read explicitly so the do-while can handle it and every
                    // following row on the same reader.
                    readerBd.Read();

                    do
                    {
                        vClasse = readerBd.GetValue(0).ToString();
                        wsStatus = (int)readerBd.GetSqlInt32(1);
                        fileResp = readerBd.GetValue(2).ToString();
                        logID = readerBd.GetValue(3).ToString();
                        respPag = (int)readerBd.GetSqlInt32(5);

                        if (wsStatus < 400)
                        {
                            if (!string.IsNullOrEmpty(fileResp))
                            {
                                if (Depurar)
                                {
                                    clsLog.Escrever("Ficheiro : " + fileResp + " Classe " + vClasse + " :: BridetiaConnectDriver.IntFichDadosERPxml");
                                }

                                // logID is passed on as the log row ID. A failure raises Erro and
                                // stops the loop before this row is marked verified, leaving it
                                // and every later row pending.
                                result = LerFicheiro(fileResp, vClasse, logID);

                                if (!result)
                                {
                                    clsLog.Escrever("Result = false (BridetiaConnectDriver.LerFicheiro) :: BridetiaConnectDriver.IntFichDadosERPxml");
                                }

                                if (!result)
                                {
                                    Erro = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            result = false;
                        }

                        if (Depurar)
                        {
                            clsLog.Escrever("ID: " + logID + " Resposta: " + result + " Ficheiro resposta: " + fileResp + 
                                " :: BridetiaConnectDriver.IntFichDadosERPxml");
                        }

                        // A 404 status counts as success, so the row is normally closed as
                        // verified with Status 1.
                        if (wsStatus == 404)
                        {
                            result = true;
                        }

                        // Only order rows store ackID, into both the Encomenda and clientesNovos
                        // 'id' parameters. For any other class, including clientesNovos, the value
                        // left by ReadXmlClie is cleared without being stored.
                        if (vClasse.Equals("Encomenda"))
                        {
                            result = AtualizaParametroWs("clientesNovos", ackID);
                            result = AtualizaParametroWs(vClasse, ackID);
                        }

                        ackID = "";

                        if (!result)
                        {
                            clsLog.Escrever("Result = false (AtualizaParametroWs) :: BridetiaConnectDriver.IntFichDadosERPxml");
                        }

                        result = AtualizaStatusLog(logID, result, respPag);

                        if (!result)
                        {
                           clsLog.Escrever("Result = false (AtualizaStatusLog) :: BridetiaConnectDriver.IntFichDadosERPxml");
                        }
                    } while (readerBd.Read());
                }
                else
                    result = true;

                readerBd.Close();
                myCommand.Dispose();

                // Skipped when an exception is thrown above.
                FecharBd();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.IntFichDadosERPxml");
                Erro = true;
            }
            return result;
        }//IntFichDadosERPxml


        // Cópia modo interface de ficheiro


        /*!
         * <summary>
         *    Copiar resposta dos WS
         * </summary>
         * <param name="vIDLog">
         *    ID do registo na tabela Log
         * </param>
         * <returns>
         *    processo com sucesso retona true
         * </returns>
         */
        public bool CopiaFileInterface(string vIDLog)
        {
            bool result = false;
            int wsStatus = 0;
            string fileResp = "";
            int respPag = 0;
            string queryStr;

            if (mAberto != 1)
            {
                result = inicializar();

                if (!result)
                {
                    clsLog.Escrever("Result = false (inicializar) :: BridetiaConnectDriver.CopiaFileInterface");
                    Erro = true;
                    return false;
                }

                result = LerConfigBD();

                if (!result)
                {
                    clsLog.Escrever("Result = false (LerConfigBD) :: BridetiaConnectDriver.CopiaFileInterface");
                    Erro = true;
                    return false;
                }
            }

            // Works on the single TabLog row chosen by IDreg, with no check of Verificado, so an
            // already processed row can be copied again.
            queryStr = "SELECT WsResposta, WsFicheiro, IDProc, NumPag  FROM dbo.TabLog WHERE (IDreg = @IDreg)";

            if (Depurar)
            {
                clsLog.Escrever(queryStr + " :: BridetiaConnectDriver.CopiaFileInterface");
            }

            try
            {
                SqlCommand myCommand = new SqlCommand(queryStr, AdoBdApp);
                myCommand.Parameters.AddWithValue("@IDreg", ValorParam(vIDLog));
                SqlDataReader readerBd = myCommand.ExecuteReader();

                if (readerBd.HasRows)
                {
                    readerBd.Read();

                    wsStatus = (int)readerBd.GetSqlInt32(0);
                    fileResp = readerBd.GetValue(1).ToString();
                    string retailProcesso = readerBd.GetValue(2).ToString();
                    respPag = (int)readerBd.GetSqlInt32(3);

                    // RetailOc is built with the row's IDProc and "4" as its last argument, and
                    // receives the TabErpCampos defaults before copying.
                    RetailOc clsRtl = new RetailOc(Manual, retailProcesso, Depurar, "4");

                    result = LerConfigRetail(clsRtl);

                    if (!result)
                    {
                        clsLog.Escrever("Result = false (LerConfigRetail) :: BridetiaConnectDriver.CopiaFileInterface");
                    }

                    if (wsStatus < 400)
                    {
                        if (!string.IsNullOrEmpty(fileResp))
                        {
                            if (Depurar)
                            {
                                clsLog.Escrever("Copia Interface Ficheiro : " + fileResp + " :: BridetiaConnectDriver.CopiaFileInterface");
                            }

                            // The response path is handed to clsRtl.CopiaFileInterface with true.
                            // A status below 400 with no file keeps the result of LerConfigRetail.
                            result = clsRtl.CopiaFileInterface(fileResp, true);

                            if (!result)
                            {
                                clsLog.Escrever("Result = false (Retail.CopiaFileInterface) :: BridetiaConnectDriver.CopiaFileInterface");
                            }
                        }
                    }
                    else
                    {
                        result = false;
                    }

                    if (Depurar)
                    {
                        clsLog.Escrever("ID: " + vIDLog + " Resposta: " + result + " Ficheiro copiado: " + fileResp +
                            " :: BridetiaConnectDriver.CopiaFileInterface");
                    }

                    if (clsRtl.Erro)
                    {
                        Erro = true;
                    }

                    // The row is marked verified whatever the outcome. When no row matches vIDLog,
                    // nothing changes and true is returned.
                    result = AtualizaStatusLog(vIDLog, result, respPag);

                    if (!result)
                    {
                        clsLog.Escrever("Result = false (AtualizaStatusLog) :: BridetiaConnectDriver.CopiaFileInterface");
                    }

                }
                else
                    result = true;

                readerBd.Close();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                clsLog.Escrever(e.Message + "-" + e.Source + " : " + e.HResult + " :: BridetiaConnectDriver.IntFichDadosERP");
                Erro = true;
            }
            return result;
        }//CopiaFileInterface

    }

}
