/*
 * Holds process-wide settings in static properties and loads them in two stages. inicializar reads
 * the SQL Server connection details from config.ini in the application folder. PerfilAtivo then
 * connects to that database and copies the active row of dbo.TabConfig into the profile, web and
 * API properties. Each query method opens a fresh connection through ligarBd into the one shared
 * AdoBdApp field, runs a single query and closes it with FecharBd. ErpTipo, filled by PerfilAtivo,
 * filters the three class lookups, so they query with an empty ERP name until PerfilAtivo has
 * succeeded.
 */
using System.Data.SqlClient;
using System.IO;
using System;

namespace LibBridetiaConnector
{
    public static class Config
    {
        /// <summary>
        /// Expected value of dbo.TabVersao.Versao; VersaoBD succeeds only on an exact string match
        /// with it.
        /// </summary>
        private const String VERDADOS = "1.0.3"; //Versão base de dados

        /// <summary>
        /// Replaced by a new connection on each ligarBd call and closed by FecharBd, so only the
        /// most recent connection is reachable.
        /// </summary>
        private static System.Data.SqlClient.SqlConnection AdoBdApp;

        // Config File
        private static String _pathLocal;           // Pasta de Logs
        private static String _servidorSQL;         // IP-Nome-DNS servidor SQL
        private static String _utilizadorSQL;       // Utilizador SQL
        private static String _chaveSQL;            // Palavra-passe SQL
        private static String _nomeBdSQL;           // Nome BD
        public static String PathLocal { get => _pathLocal; set => _pathLocal = value; }
        public static string ServidorSQL { get => _servidorSQL; set => _servidorSQL = value; }
        public static string UtilizadorSQL { get => _utilizadorSQL; set => _utilizadorSQL = value; }
        public static string ChaveSQL { get => _chaveSQL; set => _chaveSQL = value; }
        public static string NomeBdSQL { get => _nomeBdSQL; set => _nomeBdSQL = value; }

        // Ligação e acessos a bases de dados 
        //Tabela Configurações
        private static String _perfil;              // Perfil activo
        private static String _servidor;            // IP-Nome-DNS servidor SQL
        private static String _utilizador;          // Utilizador SQL
        private static String _chave;               // Palavra-passe SQL
        private static String _nomeEmpresa;         // Empresa
        /// <summary>
        /// Derived from TipoBd in PerfilAtivo: 2 when that text is exactly "Microsoft Access",
        /// otherwise 1, and 0 until PerfilAtivo has read a row.
        /// </summary>
        private static byte _tipoBD;          // 1 - SQL  2 - Microsoft Access
        private static String _tipoBd;              // Express,SQL, Access
        private static String _erpTipo;             // ERP(Eticadata, pisaWarehouse, MicroSoft)
        private static String _erpApi;              // FX IdocForceXML
        private static Boolean _clienteFinal;        // Criar cliente venda a dinheiro
        private static Boolean _clienteNumSeq;       // Criar cliente por numero sequenciado
        public static string Perfil { get => _perfil; set => _perfil = value; }
        public static string Servidor { get => _servidor; set => _servidor = value; }
        public static string Utilizador { get => _utilizador; set => _utilizador = value; }
        public static string Chave { get => _chave; set => _chave = value; }
        public static string NomeEmpresa { get => _nomeEmpresa; set => _nomeEmpresa = value; }
        public static byte TipoBD { get => _tipoBD; set => _tipoBD = value; }
        public static string TipoBd { get => _tipoBd; set => _tipoBd = value; }
        public static string ErpTipo { get => _erpTipo; set => _erpTipo = value; }
        public static string ErpApi { get => _erpApi; set => _erpApi = value; }
        public static bool ClienteFinal { get => _clienteFinal; set => _clienteFinal = value; }
        public static bool ClienteNumSeq { get => _clienteNumSeq; set => _clienteNumSeq = value; }

        //Bridetia
        private static String _webDominio;          // ligação ao Dominio + Pasta
        private static String _webServico;          // Serviço deixar em branco se não for suportado
        private static Boolean _webSeguro;          //Seguro sim, não erros ssl,tsl
        private static Int32 _webTimeOut;           // Timeout webservice
        /// <summary>
        /// Defaults to 70000, and PerfilAtivo raises any stored value below 60000 back to 70000.
        /// </summary>
        private static Double _tempoSincro;         // Tempo de sincornizacao
        private static Boolean _webRep;             // Analisar resposta dos webservices
        private static Boolean _webAck;             // Enviar Ack web services dizer que ficheiro foi lido e processado
        public static string WebDominio { get => _webDominio; set => _webDominio = value; }
        public static string WebServico { get => _webServico; set => _webServico = value; }
        public static bool WebSeguro { get => _webSeguro; set => _webSeguro = value; }
        public static int WebTimeOut { get => _webTimeOut; set => _webTimeOut = value; }
        public static double TempoSincro { get => _tempoSincro; set => _tempoSincro = value; }
        public static bool WebRep { get => _webRep; set => _webRep = value; }
        public static bool WebAck { get => _webAck; set => _webAck = value; }

        //divLoja
        private static String _apiEmpresa ;
        private static String _apiAno ;
        private static String _apiUser ;
        private static String _apiChave;
        private static String _apiPastaLog ;
        public static string APIEmpresa { get => _apiEmpresa; set => _apiEmpresa = value; }
        public static string APIAno { get => _apiAno; set => _apiAno = value; }
        public static string APIUser { get => _apiUser; set => _apiUser = value; }
        public static string APIChave { get => _apiChave; set => _apiChave = value; }
        public static string APIPastaLog { get => _apiPastaLog; set => _apiPastaLog = value; }

        /// <summary>
        /// Resets every property to its default, including those PerfilAtivo fills, then reads
        /// config.ini by line position: server, user, password, database name, then a folder that
        /// replaces PathLocal. Lines after the fifth are ignored. Returns true only when a fifth
        /// line was read; a shorter file keeps what it did read but returns false. Any I/O error,
        /// such as a missing file, also returns false.
        /// </summary>
        public static Boolean inicializar()
        {
            byte i = 0;
            string strLine;
            Boolean vIni  = false;

            ServidorSQL = "";
            UtilizadorSQL = "";
            ChaveSQL = "";
            NomeBdSQL = "";
            TempoSincro = 70000;
            Servidor = "";
            Utilizador = "";
            Chave = "";
            NomeEmpresa = "";
            WebDominio = "";
            WebServico = "";
            TipoBD = 0;
            Perfil = "";
            ErpTipo = "";
            TipoBd = "";
            WebSeguro = true;
            WebTimeOut = 0;
            WebRep = false;
            WebAck = false;
            ErpApi = "";
            APIEmpresa = "";
            APIAno = "";
            APIUser = "";
            APIChave = "";
            APIPastaLog = "";
            ClienteFinal = false;
            ClienteNumSeq = false;

            // The file path is built by plain concatenation, which relies on BaseDirectory ending
            // with a path separator, as it normally does.
            PathLocal = AppDomain.CurrentDomain.BaseDirectory;
            //Ficheiro de configuração
            try
            {
                FileStream vFileStream = new FileStream(PathLocal + "config.ini", FileMode.Open);
                //Modo de leitura
                StreamReader vFileLeitura = new StreamReader(vFileStream);
                //Em position 0
                vFileLeitura.BaseStream.Seek(0, SeekOrigin.Begin);
                // Peek returns -1 at end of file, which ends the loop. Blank lines still count as
                // positions, so an empty third line means no password and ligarBd leaves Password
                // out.
                while (vFileLeitura.Peek() >= 0)
                {
                    strLine = vFileLeitura.ReadLine();  //Ler a linha seguinte
                    i++;
                    switch (i)
                    {
                        case 1:
                            //SQL Server
                            ServidorSQL = strLine.Trim();
                            break;
                        case 2:
                            UtilizadorSQL = strLine.Trim();
                            break;
                        case 3:
                            ChaveSQL = strLine.Trim();
                            break;
                        case 4:
                            NomeBdSQL = strLine.Trim();
                            break;
                        case 5:
                            PathLocal = strLine.Trim();
                            vIni = true;
                            break;

                    }
                }
                vFileLeitura.Dispose();
                vFileStream.Close();
            }
            catch (Exception)
            {
                return false; 
            }
            return vIni;
        
        }
        /// <summary>
        /// Builds the connection string from the four config.ini values and omits Password when
        /// ChaveSQL is empty. If Open throws, it returns false and discards the exception, so
        /// callers learn only that the connection failed.
        /// </summary>
        private static Boolean ligarBd()
        {
            Boolean retorno = false;

            AdoBdApp = new SqlConnection();
            if (ChaveSQL == "")
            {
                AdoBdApp.ConnectionString = "Data Source="+ ServidorSQL + ";Initial Catalog=" + NomeBdSQL + ";Persist Security Info=False;User ID=" + UtilizadorSQL + ";";
            }
            else
            {
                AdoBdApp.ConnectionString = "Data Source=" + ServidorSQL + ";Initial Catalog=" + NomeBdSQL + ";Persist Security Info=False;User ID=" + UtilizadorSQL + ";Password=" + ChaveSQL;
            }

            try
            {
                AdoBdApp.Open();
                retorno = true;
            }
            catch (Exception) { }
            return retorno;
        }
        /// <summary>
        /// Closes whatever connection ligarBd last created. Returns false only if Close throws,
        /// which includes the case where no connection was ever created.
        /// </summary>
        private static Boolean FecharBd()
        {
            Boolean retorno = false;

            try
            {
                AdoBdApp.Close();
                retorno = true;
            }
            catch (Exception) { }

            return retorno;
        }

        /// <summary>
        /// Returns true only when connecting succeeds and the first row of dbo.TabVersao has a
        /// Versao equal to VERDADOS. An empty table leaves vResult as "" and gives false, as does
        /// any query error.
        /// </summary>
        public static bool VersaoBD()
        {
            Boolean retorno = false;
            String vResult = VERDADOS;
            String query;

            retorno = ligarBd();
            if (!retorno) return false;

            retorno = false;
            vResult = "";
            query = "SELECT Versao FROM dbo.TabVersao";
            try
            {
                SqlCommand cmd = new SqlCommand(query, AdoBdApp);
                SqlDataReader dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    dr.Read();
                    vResult = dr.GetValue(0).ToString();
                }
                dr.Close();
                cmd.Dispose();
                FecharBd();
                if (vResult.Equals(VERDADOS)) retorno = true;
            }
            catch (Exception) { FecharBd(); }
            return retorno;
        }

        public static Boolean PerfilAtivo()
        {
            Boolean retorno = false;
            String query;

            retorno = ligarBd();
            if (!retorno) return false;

            retorno = false;
            // Only the first row with Ativo = 1 is read. The column order here fixes the indexes
            // used below, so inserting a column means shifting every later index.
            query = "SELECT Perfil, TipoERP, TipoBD, BaseDados, Servidor, Utilizador, Chave, PastaBD, DominioWeb, ServicoWeb,WsSerguro,WsTimeOut,AnalisaResp,EnviaAck,PastaDriverErp,TempoSincro, EmpresaAPI, AnoAPI, UserAPI, ChaveAPI, PastaLogAPI, ClienteFinal, ClienteNumSeq FROM dbo.TabConfig WHERE (Ativo = 1)";
            try
            {
                SqlCommand cmd = new SqlCommand(query, AdoBdApp);
                SqlDataReader dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    dr.Read();
                    Perfil = dr.GetValue(0).ToString();
                    ErpTipo = dr.GetValue(1).ToString();
                    TipoBd = dr.GetValue(2).ToString();
                    if (TipoBd.Equals("Microsoft Access")) TipoBD = 2;
                    else TipoBD = 1;
                    // Reading a NULL here yields "" because DBNull's ToString is empty; the
                    // checked read of the same column follows below.
                    Utilizador = dr.GetValue(5).ToString();
                    // BaseDados (index 3) feeds NomeEmpresa. When PastaBD (index 7) is non-empty,
                    // it replaces the Servidor value taken from index 4.
                    if (!dr.IsDBNull(3)) NomeEmpresa = dr.GetValue(3).ToString();
                    if (!dr.IsDBNull(4)) Servidor = dr.GetValue(4).ToString();
                    if (!dr.IsDBNull(5)) Utilizador = dr.GetValue(5).ToString();
                    if (!dr.IsDBNull(6)) Chave = dr.GetValue(6).ToString();
                    if (!dr.IsDBNull(7))
                    {
                        if (!dr.GetValue(7).ToString().Equals("")) Servidor = dr.GetValue(7).ToString();
                    }
                    if (!dr.IsDBNull(8)) WebDominio = dr.GetValue(8).ToString();
                    if (!dr.IsDBNull(9)) WebServico = dr.GetValue(9).ToString();
                    // GetBoolean and GetInt32 need bit and int columns. Any other type throws, and
                    // the catch makes the method return false with only the earlier fields
                    // updated.
                    if (!dr.IsDBNull(10)) WebSeguro = dr.GetBoolean(10);
                    if (!dr.IsDBNull(11)) WebTimeOut = dr.GetInt32(11);
                    if (!dr.IsDBNull(12)) WebRep = dr.GetBoolean(12);
                    if (!dr.IsDBNull(13)) WebAck = dr.GetBoolean(13);
                    if (!dr.IsDBNull(14)) ErpApi = dr.GetValue(14).ToString();
                    if (!dr.IsDBNull(15)) TempoSincro = dr.GetInt32(15);
                    if (!dr.IsDBNull(16)) APIEmpresa = dr.GetValue(16).ToString();
                    if (!dr.IsDBNull(17)) APIAno = dr.GetValue(17).ToString();
                    if (!dr.IsDBNull(18)) APIUser = dr.GetValue(18).ToString();
                    if (!dr.IsDBNull(19)) APIChave = dr.GetValue(19).ToString();
                    if (!dr.IsDBNull(20)) APIPastaLog = dr.GetValue(20).ToString();
                    if (!dr.IsDBNull(21)) ClienteFinal = dr.GetBoolean(21);
                    if (!dr.IsDBNull(22)) ClienteNumSeq = dr.GetBoolean(22);
                    // E.g. a stored 30000 becomes 70000, while 90000 is kept; with a NULL column
                    // the 70000 default from inicializar already stands.
                    if (TempoSincro < 60000 ) TempoSincro = 70000;
                    retorno = true;
                }
                dr.Close();
                cmd.Dispose();
                bool ligacaoBd = FecharBd();
            }
            catch (Exception) { }
            return retorno;
        }
        /// <summary>
        /// Returns the ImpExp value of the first active class in this group for the current
        /// ErpTipo. It returns -1 when nothing matches, the connection fails or the query throws.
        /// GetByte expects a tinyint column, so any other result lies between 0 and 255.
        /// </summary>
        public static int GrupoExiste(string vPesquisa)
        {
            string query;
            int retorno = -1;

            bool ligacaoBd;
            ligacaoBd = ligarBd();
            if (!ligacaoBd) return -1;

            query = "SELECT  dbo.TabClasses.ImpExp FROM dbo.TabClasses INNER JOIN dbo.TabClassesERP " +
                "ON dbo.TabClasses.Codigo = dbo.TabClassesERP.Codigo WHERE (dbo.TabClassesERP.Inativo  = 0) " +
                "AND  (dbo.TabClasses.Grupo = @pesquisa)  AND  (dbo.TabClassesERP.Erp = @erp)";

            try
            {
                SqlCommand cmd = new SqlCommand(query, AdoBdApp);
                // A null search is sent as "" so the parameter always carries a value.
                cmd.Parameters.AddWithValue("@pesquisa", vPesquisa ?? "");
                cmd.Parameters.AddWithValue("@erp", ErpTipo ?? "");
                SqlDataReader dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    dr.Read();
                    retorno = dr.GetByte(0);
                }
                dr.Close();
                cmd.Dispose();
                FecharBd();
            }
            catch (System.Exception) { FecharBd(); }
            return retorno;
        }
        /// <summary>
        /// Same lookup as GrupoExiste, but keyed on the class Codigo instead of Grupo; with several
        /// matching rows only the first is used.
        /// </summary>
        public static int ClasseExiste(string vPesquisa)
        {
            string query;
            int retorno = -1;

            bool ligacaoBd;
            ligacaoBd = ligarBd();
            if (!ligacaoBd) return -1;

            query = "SELECT  dbo.TabClasses.ImpExp FROM dbo.TabClasses INNER JOIN dbo.TabClassesERP " +
                "ON dbo.TabClasses.Codigo = dbo.TabClassesERP.Codigo WHERE (dbo.TabClassesERP.Inativo  = 0) " +
                "AND  (dbo.TabClasses.Codigo = @pesquisa)  AND  (dbo.TabClassesERP.Erp = @erp)";

            try
            {
                SqlCommand cmd = new SqlCommand(query, AdoBdApp);
                cmd.Parameters.AddWithValue("@pesquisa", vPesquisa ?? "");
                cmd.Parameters.AddWithValue("@erp", ErpTipo ?? "");
                SqlDataReader dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    dr.Read();
                    retorno = dr.GetByte(0);
                }
                dr.Close();
                cmd.Dispose();
                FecharBd();
            }
            catch (System.Exception) { FecharBd(); }
            return retorno;
        }
        /// <summary>
        /// True when at least one active class for the current ErpTipo has ImpExp equal to vOper;
        /// false when nothing matches, the connection fails or the query throws.
        /// </summary>
        public static bool OperExiste(string vOper)
        {
            Boolean retorno = false;
            string query;

            retorno = ligarBd();
            if (!retorno) return false;

            retorno = false;
            query = "SELECT  dbo.TabClasses.Codigo FROM dbo.TabClasses INNER JOIN dbo.TabClassesERP " +
                "ON dbo.TabClasses.Codigo = dbo.TabClassesERP.Codigo WHERE (dbo.TabClassesERP.Inativo  = 0) " +
                "AND (dbo.TabClasses.ImpExp = @oper)  AND  (dbo.TabClassesERP.Erp = @erp)";
            try
            {
                SqlCommand cmd = new SqlCommand(query, AdoBdApp);
                cmd.Parameters.AddWithValue("@oper", vOper);
                cmd.Parameters.AddWithValue("@erp", ErpTipo ?? "");
                SqlDataReader dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    retorno = true;
                }
                dr.Close();
                cmd.Dispose();
                FecharBd();
            }
            catch (System.Exception) { FecharBd(); }
            return retorno;
        }
    }
}
