using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using LibBridetiaConnector;
using Xunit;

namespace BridetiaConnector.Tests
{
    /// <summary>
    /// J3 e J7: exportação dos artigos do ERP para a loja, como Program.Main a faz depois das
    /// verificações de arranque (stand-ins de SQL Server, OLE DB e loja em processo).
    /// </summary>
    public class ExportacaoTests
    {
        public static bool Exportar(string vClasse)
        {
            Assert.True(Config.inicializar());
            Assert.True(Config.VersaoBD());
            Assert.True(Config.PerfilAtivo());
            var driver = new BridetiaConnectDriver(false, false, false, "Teste de exportação");
            driver.UrlParam = "";
            bool ok = driver.ExecExportacao("", vClasse, "", "", "");
            if (ok) ok = driver.IntFichRespostas("1", vClasse, "", true);
            driver.FecharBdDriver();
            return ok;
        }

        [Fact]
        public void ArtigosChegamALojaERespostasFicamVerificadas()
        {
            using (var amb = new Ambiente())
            {
                Assert.True(Exportar("artigos"));

                var artigos = amb.Loja.Exportados("artigos");
                Assert.Equal(new[] { "ART001", "ART002", "ART003", "CAM01", "PORTES" }, artigos.Select(a => (string)a["codigo"]).ToArray());
                Assert.Equal("10.5000", (string)artigos[0]["preco"]);
                Assert.Equal("2026-11-01", (string)artigos[0]["alterado"]);
                Assert.Equal("1", (string)artigos[2]["inativo"]);
                Assert.Equal(1L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM TabLog WHERE ImpExp = 1 AND WsResposta = 200 AND Verificado = 1 AND Status = 1")));
                Assert.True(File.Exists((string)amb.Sql("SELECT WsFicheiro FROM TabLog")));
                Assert.NotNull(amb.Sql("SELECT UltSincro FROM TabConsultas WHERE Classe = 'artigos'"));

                amb.Sql("UPDATE Artig SET DataAlt = '2099-01-01 00:00:00.000', PVP1 = 8 WHERE CArt = 'ART002'", "GCO");
                Assert.True(Exportar("artigos"));
                string resposta = File.ReadAllText((string)amb.Sql("SELECT WsFicheiro FROM TabLog ORDER BY IDreg DESC"));
                Assert.Contains("ART002", resposta);
                Assert.DoesNotContain("ART001", resposta);
                Assert.Equal("8.0000", (string)amb.Loja.Exportados("artigos").Single(a => (string)a["codigo"] == "ART002")["preco"]);
            }
        }
    }
}
