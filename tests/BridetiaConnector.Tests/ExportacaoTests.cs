/*
 * Drives exports of articles from the GCO catalog to the in-process shop and checks both what the
 * shop received and what TabLog recorded. Exportar runs the startup checks, then ExecExportacao,
 * then IntFichRespostas to verify the shop's replies, and closes the driver each time. Each test
 * first changes the configuration or the ERP data over SQL, which covers a rerun after an article
 * changes, paging, XML format, the shop being down, verification from another driver, and an
 * Access-type source.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using LibBridetiaConnector;
using Xunit;

namespace BridetiaConnector.Tests
{
    /// <summary>
    /// Exportação dos artigos do ERP para a loja, como Program.Main a faz depois das
    /// verificações de arranque (stand-ins de SQL Server, OLE DB e loja em processo).
    /// </summary>
    public class ExportacaoTests
    {
        /// <summary>
        /// Returns false as soon as the export fails; the reply check only runs after a successful
        /// export.
        /// </summary>
        public static bool Exportar(string vClasse)
        {
            Assert.True(Config.inicializar());
            Assert.True(Config.VersaoBD());
            Assert.True(Config.PerfilAtivo());
            var driver = new BridetiaConnectDriver(false, false, false, "Teste de exportação");
            driver.UrlParam = "";
            bool ok = driver.ExecExportacao("", vClasse, "", "", "");
            if (ok) ok = driver.IntFichRespostas("1", vClasse, "", true);
            // The driver is closed even when ok is false, so each call starts from a new driver.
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
                // A price of 10.5 in GCO reaches the shop as "10.5000", and the change date is
                // sent without its time.
                Assert.Equal("10.5000", (string)artigos[0]["preco"]);
                Assert.Equal("2026-11-01", (string)artigos[0]["alterado"]);
                // Inactive articles are still sent, flagged with inativo "1".
                Assert.Equal("1", (string)artigos[2]["inativo"]);
                // One export makes one TabLog row: ImpExp 1, HTTP 200, verified, Status 1.
                Assert.Equal(1L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM TabLog WHERE ImpExp = 1 AND WsResposta = 200 AND Verificado = 1 AND Status = 1")));
                Assert.True(File.Exists((string)amb.Sql("SELECT WsFicheiro FROM TabLog")));
                // UltSincro is set once the reply is verified, so the next run only sends articles
                // changed after it.
                Assert.NotNull(amb.Sql("SELECT UltSincro FROM TabConsultas WHERE Classe = 'artigos'"));

                // Moving DataAlt past the last sync makes ART002 the only changed article, so the
                // reply of the newest log row names it and not ART001.
                amb.Sql("UPDATE Artig SET DataAlt = '2099-01-01 00:00:00.000', PVP1 = 8 WHERE CArt = 'ART002'", "GCO");
                Assert.True(Exportar("artigos"));
                string resposta = File.ReadAllText((string)amb.Sql("SELECT WsFicheiro FROM TabLog ORDER BY IDreg DESC"));
                Assert.Contains("ART002", resposta);
                Assert.DoesNotContain("ART001", resposta);
                Assert.Equal("8.0000", (string)amb.Loja.Exportados("artigos").Single(a => (string)a["codigo"] == "ART002")["preco"]);
            }
        }

        [Fact]
        public void PaginasEnviamCadaArtigoUmaVezEApagaTabApagaPrimeiro()
        {
            using (var amb = new Ambiente())
            {
                Assert.True(Exportar("artigos"));
                amb.Sql("DELETE FROM Artig WHERE CArt = 'ART003'", "GCO");
                // PagNum 2 with UltSincro cleared resends all four remaining articles in two
                // pages, and ApagaTab 1 makes the shop drop ART003, which is gone from GCO.
                amb.Sql("UPDATE TabConsultas SET PagNum = 2, UltSincro = NULL, ApagaTab = 1");
                Assert.True(Exportar("artigos"));

                Assert.Equal(new[] { "ART001", "ART002", "CAM01", "PORTES" }, amb.Loja.Exportados("artigos").Select(a => (string)a["codigo"]).ToArray());
                // IDreg > 1 skips the log row of the first export.
                using (var ligacao = new SqlConnection("Data Source=127.0.0.1," + amb.Servidor.Porta + ";Initial Catalog=BridetiaConnector;User ID=sa"))
                using (var cmd = new SqlCommand("SELECT NumPag, WsFicheiro FROM TabLog WHERE IDreg > 1 ORDER BY IDreg", ligacao))
                {
                    ligacao.Open();
                    var r = cmd.ExecuteReader();
                    string enviados = "";
                    int paginas = 0;
                    while (r.Read())
                    {
                        paginas++;
                        // NumPag counts from 1 in the order the pages were logged.
                        Assert.Equal(paginas, r.GetInt32(0));
                        enviados += File.ReadAllText(r.GetString(1));
                    }
                    Assert.Equal(2, paginas);
                    // Splitting on a code and skipping the first piece leaves one piece per
                    // occurrence, so Single proves each article was sent in exactly one page.
                    foreach (string codigo in new[] { "ART001", "ART002", "CAM01", "PORTES" })
                        Assert.Single(enviados.Split(new[] { codigo }, StringSplitOptions.None).Skip(1));
                }
            }
        }

        [Fact]
        public void ClasseXmlComRegistoRecusadoFicaComStatus0()
        {
            using (var amb = new Ambiente())
            {
                // A column name with a space reaches the shop as preco_x0020_venda, the
                // XML-encoded form of the space.
                amb.Sql("UPDATE TabClasses SET FormatEnvio = 'XML', FormatResposta = 'XML' WHERE Codigo = 'artigos'");
                amb.Sql("UPDATE TabConsultaCampos SET Coluna = '[preco venda]' WHERE Campo = 'PVP1'");
                // An article with an empty code is sent too; the shop keeps only the five valid
                // ones, and the rejected record leaves the verified row with Status 0.
                amb.Sql("INSERT INTO Artig (CArt, Descr, DataAlt) VALUES ('', 'Sem código', '2026-11-02 00:00:00.000')", "GCO");
                Assert.True(Exportar("artigos"));

                Assert.Equal(5, amb.Loja.Exportados("artigos").Count);
                Assert.Equal("7.2500", (string)amb.Loja.Exportados("artigos")[1]["preco_x0020_venda"]);
                Assert.EndsWith(".xml", (string)amb.Sql("SELECT WsFicheiro FROM TabLog"));
                Assert.Equal(0L, Convert.ToInt64(amb.Sql("SELECT Status FROM TabLog WHERE Verificado = 1")));
            }
        }

        [Fact]
        public void LojaEmBaixoDevolveFalsoERegistaOErro()
        {
            using (var amb = new Ambiente())
            {
                // With the shop stopped the export fails, and the log names enviaPedidoWs and the
                // failing ExecConsulta.
                amb.Loja.Parar();
                Assert.False(Exportar("artigos"));

                string registos = string.Join("", Directory.GetFiles(amb.Pasta, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
                Assert.Contains("BridetiaConsulta.enviaPedidoWs", registos);
                Assert.Contains("Result = false (Consulta.ExecConsulta)", registos);

                // O mesmo driver volta a exportar e a importar quando a loja regressa.
                var driver = ImportacaoGcoTests.Driver();
                // The same driver fails in both directions while the shop is down, then succeeds
                // after Iniciar.
                Assert.False(driver.ExecExportacao("", "artigos", "", "", ""));
                Assert.False(driver.ExecImportacao("", "clientesNovos", "", "", ""));
                amb.Loja.Iniciar();
                Assert.True(driver.ExecExportacao("", "artigos", "", "", ""));
                Assert.True(driver.ExecImportacao("", "clientesNovos", "", "", ""));
                driver.FecharBdDriver();
            }
        }

        [Fact]
        public void RespostaVerificadaPeloSeuIdNoutroDriverMoveADataDeSincronizacao()
        {
            using (var amb = new Ambiente())
            {
                var driver = ImportacaoGcoTests.Driver();
                Assert.True(driver.ExecExportacao("", "artigos", "", "", ""));
                driver.FecharBdDriver();

                driver = ImportacaoGcoTests.Driver();
                // A new driver verifies the reply given only its TabLog IDreg, with no class
                // named.
                Assert.True(driver.IntFichRespostas("1", "", Convert.ToString(amb.Sql("SELECT IDreg FROM TabLog")), true));
                driver.FecharBdDriver();
                // The verification moves UltSincro to a date even though it ran in a driver other
                // than the exporter.
                Assert.IsType<DateTime>(amb.Sql("SELECT UltSincro FROM TabConsultas WHERE Classe = 'artigos'"));
            }
        }

        [Fact]
        public void ExportacaoDeBaseAccessPaginada()
        {
            using (var amb = new Ambiente())
            {
                // Builds a "loja" catalog from the GCO script in the temp folder and points
                // PastaBD at loja.db there with type Microsoft Access, so the articles are read
                // from that source instead of the GCO catalog.
                SqlServerStub.Catalogo.CorrerScript(amb.Pasta, "loja", Path.Combine(Ambiente.Raiz, "stubs", "GCOAPI", "GCO.sql"));
                amb.Sql("UPDATE TabConfig SET TipoBD = 'Microsoft Access', PastaBD = '" + Path.Combine(amb.Pasta, "loja.db") + "'");
                amb.Sql("UPDATE TabConsultas SET PagNum = 2");
                Assert.True(Exportar("artigos"));

                Assert.Equal(new[] { "ART001", "ART002", "ART003", "CAM01", "PORTES" }, amb.Loja.Exportados("artigos").Select(a => (string)a["codigo"]).ToArray());
                // This source gives the price as "10.5", not the "10.5000" of the SQL Server path.
                Assert.Equal("10.5", (string)amb.Loja.Exportados("artigos")[0]["preco"]);
                // Five articles in pages of two make three pages (2, 2 and 1), each logged and
                // verified with Status 1.
                Assert.Equal(3L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM TabLog WHERE Verificado = 1 AND Status = 1")));
            }
        }
    }
}
