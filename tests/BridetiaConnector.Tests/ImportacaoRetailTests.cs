/*
 * Covers the import path when the profile's ERP is Retail: the driver writes the shop's customers
 * and orders as lines of an interface file in the ERP folder instead of rows in a database.
 * PerfilRetail switches TabConfig to Retail, adds the EncCab and EncLinhas classes, keeps only the
 * given classes active with their id parameters at 0, and fills the Retail defaults; it returns
 * the path of the interface file. Importar then fetches and runs the ERP step with a new driver.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LibBridetiaConnector;
using Xunit;

namespace BridetiaConnector.Tests
{
    /// <summary>
    /// Clientes e encomendas da loja no ficheiro de interface do ERP Retail, entregue na pasta
    /// do ERP (PastaDriverErp) como MelmeNixOpenCart.txt.
    /// </summary>
    public class ImportacaoRetailTests
    {
        /// <summary>
        /// Perfil Retail: catálogo RETAIL com um cliente já existente (NIF do cliente 2 da loja),
        /// os valores por defeito do Retail e as classes indicadas ativas.
        /// </summary>
        private static string PerfilRetail(Ambiente amb, params string[] vClasses)
        {
            SqlServerStub.Catalogo.CorrerScript(amb.Dados, "RETAIL", Path.Combine(Ambiente.Raiz, "stubs", "Retail", "Retail.sql"));
            string pastaErp = Path.Combine(amb.Pasta, "erp");
            Directory.CreateDirectory(pastaErp);
            amb.Sql("UPDATE TabConfig SET TipoERP = 'Retail', BaseDados = 'RETAIL', PastaDriverErp = '" + pastaErp + "'");
            amb.Sql("INSERT INTO TabClasses (Codigo, Grupo, ImpExp, Comando, FormatEnvio, FormatResposta, Metodo, OrdemExe) VALUES ('EncCab', 'LOJA', 2, 'GET', 'XML', 'XML', 'EncCab', 4)");
            amb.Sql("INSERT INTO TabClasses (Codigo, Grupo, ImpExp, Comando, FormatEnvio, FormatResposta, Metodo, OrdemExe) VALUES ('EncLinhas', 'LOJA', 2, 'GET', 'XML', 'XML', 'EncLinhas', 5)");
            // Clearing TabClassesERP first leaves only the classes listed in vClasses active.
            amb.Sql("DELETE FROM TabClassesERP");
            foreach (string classe in vClasses)
            {
                amb.Sql("INSERT INTO TabClassesERP (Codigo, Erp, Inativo) VALUES ('" + classe + "', 'Retail', 0)");
                // An id of 0 makes the shop return every record of the class.
                amb.Sql("INSERT INTO TabWsParametros (Perfil, Erp, Classe, Codigo, Valor) VALUES ('LOJA', 'Retail', '" + classe + "', 'id', '0')");
            }
            // Each entry is split on '|' into Codigo and ValorTxt; these values (CTT, PP, V1,
            // ENCW, 2026, NAC) reappear in the interface lines.
            foreach (string campo in new[] { "CarrierID|CTT", "PaymentID|PP", "SalesmanID|V1", "RtlTransDocument|ENCW", "RtlTransSerial|2026", "PriceLineID|1", "ZoneID|NAC", "CustomerLevel|0" })
                amb.Sql("INSERT INTO TabErpCampos (Perfil, Erp, Codigo, ValorTxt) VALUES ('LOJA', 'Retail', '" + campo.Split('|')[0] + "', '" + campo.Split('|')[1] + "')");
            return Path.Combine(pastaErp, "MelmeNixOpenCart.txt");
        }

        private static bool Importar()
        {
            var driver = ImportacaoGcoTests.Driver();
            // With && the ERP step is skipped if the fetch fails, and the driver is closed either
            // way.
            bool ok = driver.ExecImportacao("", "", "", "", "") && driver.IntFichDadosERP("2", "", "");
            driver.FecharBdDriver();
            return ok;
        }

        [Fact]
        public void ClientesEEncomendasViramFicheiroDeInterface()
        {
            using (var amb = new Ambiente())
            {
                string interface_ = PerfilRetail(amb, "clientesNovos", "Encomenda");
                Assert.True(Importar());

                string[] linhas = File.ReadAllLines(interface_);
                Assert.All(linhas, l => Assert.True(l.StartsWith("\u0002A|") && l.EndsWith("\u0003")));
                // Only customers 1 and 3 get a CLIN line; the one whose NIF already exists in
                // RETAIL is skipped.
                Assert.Equal(new[] { "1", "3" }, linhas.Where(l => l.StartsWith("\u0002A|CLIN|")).Select(l => l.Split('|')[2]).ToArray());
                Assert.Equal("\u0002A|CLIN|1|Ana Silva|Rua das Flores 10||4000-100 Porto|123456789|912345678|1|||NAC|PP|ana.silva@exemplo.pt|V1|CTT|0|1|1\u0003", linhas[0]);
                string[] nec = linhas.Where(l => l.StartsWith("\u0002A|NEC|")).ToArray();
                Assert.Equal(3, nec.Length);
                // Order headers carry the document type and series from TabErpCampos, then the
                // order number and date.
                Assert.StartsWith("\u0002A|NEC|ENCW|2026|102|2026-11-03|C900|CTT|Costa & Filhos Lda|", nec[1]);
                Assert.Equal("26.00", nec[0].Split('|')[15]);
                string[] nel = linhas.Where(l => l.StartsWith("\u0002A|NEL|")).ToArray();
                Assert.EndsWith("|ART001|2|10.50|Caneca de barro|26.00|0|0\u0003", nel[0]);
                Assert.EndsWith("|CAM01|2|19.90|Camisola|39.80|1|2\u0003", nel[1]);
                // All classes go into a single delivered file, logged as one row with ImpExp 4 and
                // Metodo 'FILE'.
                Assert.Equal(1L, Convert.ToInt64(amb.Sql("SELECT COUNT(*) FROM TabLog WHERE ImpExp = 4 AND Metodo = 'FILE'")));
                Assert.Equal("103", amb.Sql("SELECT Valor FROM TabWsParametros WHERE Erp = 'Retail' AND Classe = 'Encomenda'"));
            }
        }

        [Fact]
        public void CabecalhosELinhasSoltosDaoNecENel()
        {
            using (var amb = new Ambiente())
            {
                string interface_ = PerfilRetail(amb, "EncCab", "EncLinhas");
                Assert.True(Importar());

                string[] linhas = File.ReadAllLines(interface_);
                // Separate header and line classes still give three NEC and three NEL lines under
                // the same document and series.
                Assert.Equal(3, linhas.Count(l => l.StartsWith("\u0002A|NEC|ENCW|2026|")));
                Assert.Equal(3, linhas.Count(l => l.StartsWith("\u0002A|NEL|ENCW|2026|")));
                Assert.Contains("\u0002A|NEL|ENCW|2026|102|CAM01|2|19.90|Camisola|39.80|1|5002\u0003", linhas);
                Assert.Equal("103", amb.Sql("SELECT Valor FROM TabWsParametros WHERE Classe = 'EncCab'"));
            }
        }

        [Fact]
        public void EntregaEsperaPeloFicheiroAnteriorECopiaFileInterfaceRepete()
        {
            using (var amb = new Ambiente())
            {
                string interface_ = PerfilRetail(amb, "clientesNovos");
                // A file still in place blocks delivery: the import waits until it is gone, and
                // deleting it after 2000 ms makes the elapsed time at least 2000 ms.
                File.WriteAllText(interface_, "anterior");
                var relogio = Stopwatch.StartNew();
                Task.Delay(2000).ContinueWith(t => File.Delete(interface_));
                Assert.True(Importar());
                Assert.True(relogio.ElapsedMilliseconds >= 2000);
                Assert.StartsWith("\u0002A|CLIN|1|", File.ReadAllText(interface_));

                File.Delete(interface_);
                string idLog = amb.Sql("SELECT IDreg FROM TabLog WHERE Metodo = 'FILE'").ToString();
                var driver = ImportacaoGcoTests.Driver();
                // CopiaFileInterface rebuilds the deleted file from its FILE log row and marks
                // that row verified.
                Assert.True(driver.CopiaFileInterface(idLog));
                driver.FecharBdDriver();
                Assert.StartsWith("\u0002A|CLIN|1|", File.ReadAllText(interface_));
                Assert.Equal(1L, Convert.ToInt64(amb.Sql("SELECT Verificado FROM TabLog WHERE IDreg = " + idLog)));
            }
        }
    }
}
