/*
 * Checks how Config reads the active profile and the ERP classes from the configuration catalog
 * that each Ambiente builds and loads through Config.inicializar, and that Licenca rejects the
 * sample data. Each test calls PerfilAtivo first, then reads the static fields it filled, and
 * changes TabConfig or TabClassesERP over SQL between calls to see the new values picked up.
 */
using LibBridetiaConnector;
using Xunit;

namespace BridetiaConnector.Tests
{
    /// <summary>
    /// Config e Licenca sobre a base de configuração (stand-in de SQL Server).
    /// </summary>
    public class ConfigTests
    {
        [Fact]
        public void PerfilAtivoCarregaALinhaAtiva()
        {
            using (var amb = new Ambiente())
            {
                // The values read back are not the raw columns: a stored TempoSincro of 30000
                // reads as 70000, and TipoBD 'Access' reads as 1.
                amb.Sql("UPDATE dbo.TabConfig SET TempoSincro = 30000, PastaBD = '/dados/loja.mdb', TipoBD = 'Access'");
                Assert.True(Config.VersaoBD());
                Assert.True(Config.PerfilAtivo());
                Assert.Equal("LOJA", Config.Perfil);
                Assert.Equal("Gestexper_Gco", Config.ErpTipo);
                Assert.Equal(70000, Config.TempoSincro);
                Assert.Equal("/dados/loja.mdb", Config.Servidor);
                Assert.Equal(1, Config.TipoBD);
                Assert.Equal(30, Config.WebTimeOut);
                Assert.False(Config.WebSeguro);

                // 'Microsoft Access' gives TipoBD 2, and with PastaBD empty Servidor falls back to
                // the SQL server address that Ambiente wrote into TabConfig.
                amb.Sql("UPDATE dbo.TabConfig SET TipoBD = 'Microsoft Access', PastaBD = ''");
                Assert.True(Config.PerfilAtivo());
                Assert.Equal(2, Config.TipoBD);
                Assert.StartsWith("127.0.0.1,", Config.Servidor);
            }
        }

        [Fact]
        public void GrupoEClasseDevolvemImpExpOuMenosUm()
        {
            using (var amb = new Ambiente())
            {
                Assert.True(Config.PerfilAtivo());
                // Both lookups return the class's ImpExp value (1 for the ART group, 2 for
                // clientesNovos), and -1 when nothing matches.
                Assert.Equal(1, Config.GrupoExiste("ART"));
                Assert.Equal(2, Config.ClasseExiste("clientesNovos"));
                Assert.Equal(-1, Config.ClasseExiste("naoExiste"));
                Assert.True(Config.OperExiste("2"));
                Assert.False(Config.OperExiste("3"));

                // Marking artigos inactive hides both its group and operation 1.
                amb.Sql("UPDATE dbo.TabClassesERP SET Inativo = 1 WHERE Codigo = 'artigos'");
                Assert.Equal(-1, Config.GrupoExiste("ART"));
                Assert.False(Config.OperExiste("1"));
                // A class assigned to an ERP other than the profile's counts as missing.
                amb.Sql("UPDATE dbo.TabClassesERP SET Erp = 'Retail' WHERE Codigo = 'clientesNovos'");
                Assert.Equal(-1, Config.ClasseExiste("clientesNovos"));
            }
        }

        [Fact]
        public void LicencaRecusaOsDadosDeExemplo()
        {
            using (var amb = new Ambiente())
            {
                Assert.True(Config.PerfilAtivo());
                Assert.False(Licenca.LicencaOk());
                // After a failed check ChaveApi stays empty.
                Assert.Equal("", Licenca.ChaveApi);
            }
        }
    }
}
