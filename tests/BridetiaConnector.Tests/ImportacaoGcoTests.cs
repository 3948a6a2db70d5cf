/*
 * Imports new customers and orders from the shop into the GCO catalog and checks the resulting
 * rows. Driver runs the startup checks and returns an open driver that the Retail and export tests
 * reuse; the caller closes it. The flow is ExecImportacao, which fetches and logs each reply file
 * as unverified, then IntFichDadosERP, which writes those files into the ERP, then
 * IntFichRespostas. The tests edit saved reply files and the id parameters between steps, and read
 * messages back through Registos.
 */
using System;
using System.IO;
using System.Linq;
using LibBridetiaConnector;
using Xunit;

namespace BridetiaConnector.Tests
{
    /// <summary>
    /// Clientes e encomendas da loja para o ERP GCO (stand-ins da API GCO e do ADO).
    /// </summary>
    public class ImportacaoGcoTests
    {
        public static BridetiaConnectDriver Driver()
        {
            Assert.True(Config.inicializar());
            Assert.True(Config.VersaoBD());
            Assert.True(Config.PerfilAtivo());
            var driver = new BridetiaConnectDriver(false, false, false, "Teste de importação");
            driver.UrlParam = "";
            return driver;
        }

        /// <summary>
        /// Searches every subfolder of the temp folder, so log files anywhere under it are
        /// included.
        /// </summary>
        public static string Registos(Ambiente amb)
        {
            return string.Join("", Directory.GetFiles(amb.Pasta, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
        }

        [Fact]
        public void ImportaClientesEEncomendasParaOGco()
        {
            using (var amb = new Ambiente())
            {
                var driver = Driver();
                // An empty class runs every active import class; here that yields two reply rows
                // with HTTP 200, still unverified.
                Assert.True(driver.ExecImportacao("", "", "", "", ""));
                Assert.Equal(2L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM TabLog WHERE ImpExp = 2 AND WsResposta = 200 AND Verificado = 0")));
                string encomendas = (string)amb.Sql("SELECT WsFicheiro FROM TabLog WHERE Classe = 'Encomenda'");
                Assert.Contains("<order_id>101</order_id>", File.ReadAllText(encomendas));
                // O NIF da 103 chega só no campo personalizado, na forma serializada a:2:{...}.
                File.WriteAllText(encomendas, File.ReadAllText(encomendas).Replace("<payment_tax_id>212121219</payment_tax_id>",
                    "<payment_tax_id></payment_tax_id><payment_custom_field>a:2:{i:0;s:4:\"Nif:\";i:1;s:9:\"212121219\";}</payment_custom_field>"));
                Assert.True(driver.IntFichDadosERP("2", "", ""));
                Assert.True(driver.IntFichRespostas("3", "", "", false));
                driver.FecharBdDriver();

                string log = Registos(amb);
                Assert.Equal(3L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM Clien WHERE CCli IN (1, 2, 3)", "GCO")));
                Assert.Equal("123456789", amb.Sql("SELECT NContrib FROM Clien WHERE CCli = 1", "GCO"));
                Assert.Equal(3L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM EncCB", "GCO")));
                Assert.Equal("PORTES", amb.Sql("SELECT CArt FROM EncLn WHERE NReg = 1 AND NLin = 1", "GCO"));
                Assert.Equal("ART001", amb.Sql("SELECT CArt FROM EncLn WHERE NReg = 1 AND NLin = 2", "GCO"));
                const string portes103 = " FROM EncLn l JOIN EncCB c ON c.CLan = l.CLan AND c.CSer = l.CSer AND c.NReg = l.NReg WHERE c.VRef = '103' AND l.CArt = 'PORTES'";
                // Shipping for order 103 is one unit worth 5.0.
                Assert.Equal(1.0, Convert.ToDouble(amb.Sql("SELECT l.Qtd" + portes103, "GCO")));
                Assert.Equal(5.0, Convert.ToDouble(amb.Sql("SELECT l.Valor" + portes103, "GCO")));
                // CAM01 also gets a lot row in ArLot.
                Assert.NotNull(amb.Sql("SELECT CLot FROM ArLot WHERE CArt = 'CAM01'", "GCO"));
                // The NIF taken from the serialized custom field reaches EncMo.
                Assert.Equal("212121219", amb.Sql("SELECT NContrib FROM EncMo", "GCO"));
                // The order id parameter moves to the last order read, 103, so the next fetch
                // starts after it.
                Assert.Equal("103", amb.Sql("SELECT Valor FROM TabWsParametros WHERE Classe = 'Encomenda'"));
                // After IntFichRespostas no import row is left unverified.
                Assert.Equal(0L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM TabLog WHERE ImpExp = 2 AND Verificado = 0")));
            }
        }

        [Fact]
        public void RepeticaoESaltadaEClienteNaoNumericoERecusado()
        {
            using (var amb = new Ambiente())
            {
                // An import class the shop does not know gets a 404, which is logged like any
                // other reply.
                amb.Sql("INSERT INTO TabClasses (Codigo, Grupo, ImpExp, Comando, FormatEnvio, FormatResposta, Metodo, OrdemExe) VALUES ('promocoes', 'LOJA', 2, 'GET', 'XML', 'XML', 'promocoes', 4)");
                amb.Sql("INSERT INTO TabClassesERP (Codigo, Erp, Inativo) VALUES ('promocoes', 'Gestexper_Gco', 0)");
                var driver = Driver();
                Assert.True(driver.ExecImportacao("", "", "", "", ""));
                Assert.Equal(404L, Convert.ToInt64(amb.Sql("SELECT WsResposta FROM TabLog WHERE Classe = 'promocoes'")));
                Assert.True(driver.IntFichDadosERP("2", "", ""));
                driver.FecharBdDriver();
                // The ERP step still returns true and marks the 404 row verified, so it is not
                // retried.
                Assert.Equal(1L, Convert.ToInt64(amb.Sql("SELECT Verificado FROM TabLog WHERE Classe = 'promocoes'")));

                // Os parâmetros id voltam a 0: a loja devolve tudo outra vez e nada é repetido.
                amb.Sql("UPDATE TabWsParametros SET Valor = '0'");
                driver = Driver();
                Assert.True(driver.ExecImportacao("", "clientesNovos", "", "", ""));
                Assert.True(driver.IntFichDadosERP("2", "", ""));
                driver.FecharBdDriver();
                Assert.Equal(4L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM Clien", "GCO")));
                // The order count matches the first import, and the duplicate customer is only
                // reported in the log.
                Assert.Equal(3L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM EncCB", "GCO")));
                Assert.Contains("Cliente 1 já existe no ERP", Registos(amb));

                // Só a 101 falta no ERP: é gravada outra vez, e as linhas da 102 e da 103, já
                // existentes e saltadas, não entram no seu documento.
                amb.Sql("DELETE FROM EncLn WHERE NReg = 1", "GCO");
                amb.Sql("DELETE FROM EncCB WHERE VRef = '101'", "GCO");
                driver = Driver();
                Assert.True(driver.ExecImportacao("", "Encomenda", "", "", ""));
                Assert.True(driver.IntFichDadosERP("2", "", ""));
                driver.FecharBdDriver();
                Assert.Equal(2L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM EncLn l JOIN EncCB c ON c.CLan = l.CLan AND c.CSer = l.CSer AND c.NReg = l.NReg WHERE c.VRef = '101'", "GCO")));
                // With 101 given two lines again, the table totals five lines.
                Assert.Equal(5L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM EncLn", "GCO")));

                amb.Sql("UPDATE TabWsParametros SET Valor = '0'");
                amb.Sql("DELETE FROM EncCB", "GCO");
                driver = Driver();
                Assert.True(driver.ExecImportacao("", "Encomenda", "", "", ""));
                string ficheiro = (string)amb.Sql("SELECT WsFicheiro FROM TabLog WHERE Verificado = 0");
                // Replacing customer 1 with the non-numeric A1 makes the ERP step fail.
                File.WriteAllText(ficheiro, File.ReadAllText(ficheiro).Replace("<customer_id>1</customer_id>", "<customer_id>A1</customer_id>"));
                Assert.False(driver.IntFichDadosERP("2", "", ""));
                driver.FecharBdDriver();
                Assert.Contains("Código de cliente não é numérico A1", Registos(amb));
                // No order header is written at all, not even for the orders whose customers are
                // numeric.
                Assert.Equal(0L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM EncCB", "GCO")));
            }
        }
    }
}
