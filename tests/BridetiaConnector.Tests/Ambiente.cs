using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using LibBridetiaConnector;
using SqlServerStub;
using WebShopStub;
using Xunit;

// As definições (Config) são estáticas: os testes não correm em paralelo.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridetiaConnector.Tests
{
    /// <summary>
    /// Cultura portuguesa (o programa foi escrito para Windows em português), uma pasta temporária
    /// e o stand-in de SQL Server em processo, com a base de configuração de db/.
    /// </summary>
    public class Ambiente : IDisposable
    {
        public static string Raiz
        {
            get
            {
                string d = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(d, "BridetiaConnector.sln"))) d = Path.GetDirectoryName(d);
                return d;
            }
        }

        public static string NovaPasta()
        {
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-PT");
            string pasta = Path.Combine(Path.GetTempPath(), "bridetia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return pasta + Path.DirectorySeparatorChar;
        }

        public readonly string Pasta;
        public readonly string Dados;
        public readonly ServidorSql Servidor;
        public readonly LojaWeb Loja;

        /// <summary>
        /// Catálogo BridetiaConnector com o esquema e a configuração de exemplo; config.ini ao lado
        /// dos testes aponta para ele, e Config.inicializar() lê-o como o programa faz.
        /// </summary>
        public Ambiente()
        {
            Pasta = NovaPasta();
            Dados = Path.Combine(Pasta, "dados");
            Catalogo.CorrerScript(Dados, "BridetiaConnector", Path.Combine(Raiz, "db", "BridetiaConnector.sql"));
            Catalogo.CorrerScript(Dados, "BridetiaConnector", Path.Combine(Raiz, "db", "ConfiguracaoExemplo.sql"));
            Catalogo.CorrerScript(Dados, "GCO", Path.Combine(Raiz, "stubs", "GCOAPI", "GCO.sql"));
            Servidor = new ServidorSql(Dados, 0);
            Servidor.Iniciar();
            Loja = new LojaWeb(0, "chave-loja", Path.Combine(Raiz, "stubs", "WebShop", "loja.json"));
            Loja.Iniciar();
            Sql("UPDATE dbo.TabConfig SET Servidor = '127.0.0.1," + Servidor.Porta + "', DominioWeb = 'http://127.0.0.1:" + Loja.Porta + "/'");
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "config.ini"), ConfigIni);
            Assert.True(Config.inicializar());
        }

        public string ConfigIni
        {
            get { return "127.0.0.1," + Servidor.Porta + "\nsa\n\nBridetiaConnector\n" + Pasta + "\n"; }
        }

        /// <summary>
        /// Corre uma instrução no catálogo vCatalogo do stand-in.
        /// </summary>
        public object Sql(string vSql, string vCatalogo = "BridetiaConnector")
        {
            using (var ligacao = new SqlConnection("Data Source=127.0.0.1," + Servidor.Porta + ";Initial Catalog=" + vCatalogo + ";User ID=sa"))
            using (var cmd = new SqlCommand(vSql, ligacao))
            {
                ligacao.Open();
                return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            Servidor.Parar();
            Loja.Parar();
        }
    }
}
