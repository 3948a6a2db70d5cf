/*
 * Exercises ZaldaLin's Principal and Encomenda against a GCO catalog on the database server that
 * Ambiente provides. Principal keeps static state: inicializar clears it, setValorDef loads field
 * defaults, LoginAPI opens a catalog, UltimoErro holds the last failure text, and TerminarAPI
 * closes the session. The order tests load defaults, log in, and then drive Encomenda, validating
 * with podeGuardar before GuardarCab and with podeGuardarLn before GuardarLnh.
 */
using System;
using System.Data.SqlClient;
using LibBridetiaConnector;
using Xunit;
using ZaldaLin;

namespace BridetiaConnector.Tests
{
    /// <summary>
    /// Principal e Encomenda sobre o catálogo GCO (stand-ins da API GCO e do ADO).
    /// </summary>
    public class ZaldaLinGcoTests
    {
        /// <summary>
        /// Os valores por defeito do perfil de exemplo (TabErpCampos), como LerConfigGco os passa.
        /// </summary>
        private static void ValoresPorDefeito(Ambiente amb)
        {
            // Clears earlier values first, so defaults left by a previous test do not leak into
            // this one.
            Principal.inicializar(false);
            // Connects as sa with no password to the BridetiaConnector catalog on Ambiente's port,
            // and loads every field code with its text value as a default.
            using (var ligacao = new SqlConnection("Data Source=127.0.0.1," + amb.Servidor.Porta + ";Initial Catalog=BridetiaConnector;User ID=sa"))
            using (var cmd = new SqlCommand("SELECT Codigo, ValorTxt FROM TabErpCampos", ligacao))
            {
                ligacao.Open();
                var r = cmd.ExecuteReader();
                while (r.Read()) Principal.setValorDef(r.GetString(0), r.GetString(1));
            }
        }

        [Fact]
        public void ConfiguracoesAceitamOsValoresDeExemploENomeiamOPrimeiroEmFalta()
        {
            using (var amb = new Ambiente())
            {
                Principal.inicializar(false);
                // With no defaults loaded, configuracoes fails and UltimoErro names the first
                // missing value, here the activity code.
                Assert.False(Principal.configuracoes());
                Assert.Equal("Código actividade não indicado (configurações)", Principal.UltimoErro);

                ValoresPorDefeito(amb);
                Assert.True(Principal.configuracoes());
                // The arguments are the server as "host,port", then the user, the password, the
                // catalog and a year.
                Assert.True(Principal.LoginAPI("127.0.0.1," + amb.Servidor.Porta, "sa", "", "GCO", 2026));
                // configuracoesOk runs after login because it checks the configured codes against
                // the catalog. Setting CVen to 99 makes it fail with the vendor message.
                Assert.True(Principal.configuracoesOk());
                Principal.setValorDef("CVen", "99");
                Assert.False(Principal.configuracoesOk());
                Assert.Equal("Código de vendedor não existe ou inválido (configurações)", Principal.UltimoErro);
                Assert.True(Principal.TerminarAPI());
            }
        }

        [Fact]
        public void LoginFalhaComARazaoQuandoOCatalogoNaoAbre()
        {
            using (var amb = new Ambiente())
            {
                // When the catalog cannot be opened, login returns false, and UltimoErro contains
                // both the catalog name and the method name.
                Assert.False(Principal.LoginAPI("127.0.0.1," + amb.Servidor.Porta, "sa", "", "NaoExiste", 2026));
                Assert.Contains("NaoExiste", Principal.UltimoErro);
                Assert.Contains("ZaldaLin.Principal.LoginAPI", Principal.UltimoErro);
            }
        }

        [Fact]
        public void EncomendaComNumeroJaExistenteDevolve2()
        {
            using (var amb = new Ambiente())
            {
                ValoresPorDefeito(amb);
                Assert.True(Principal.LoginAPI("127.0.0.1," + amb.Servidor.Porta, "sa", "", "GCO", 2026));
                // Inserting header ENC W/5 beforehand makes podeGuardar for document number 5
                // return 2, the duplicate result, instead of 1.
                amb.Sql("INSERT INTO EncCB (CLan, CSer, NReg, VRef, CCli) VALUES ('ENC', 'W', 5, '500', 9999)", "GCO");
                var enc = new Encomenda();
                enc.CabNumeroDocumento = "5";
                enc.CabCodigoCliente = "9999";
                Assert.Equal(2, enc.podeGuardar());
                Assert.Contains("ENC W/5 já existe", enc.UltimoErro);
                Principal.TerminarAPI();
            }
        }

        [Fact]
        public void EncomendaSemCodigoAchaOClientePeloNifGuardaOsAcoresERecusaALinhaNaoGravada()
        {
            using (var amb = new Ambiente())
            {
                ValoresPorDefeito(amb);
                Assert.True(Principal.LoginAPI("127.0.0.1," + amb.Servidor.Porta, "sa", "", "GCO", 2026));
                var enc = new Encomenda();
                // No client code is set, so podeGuardar finds client 9999 through the NIF and
                // fills CabCodigoCliente with it.
                enc.CabReferenciaCliente = "600";
                enc.CabClienteNif = "999999990";
                // 'A' is saved as sgAcores in the EspFisc column, which is read back through VRef
                // 600.
                enc.CabEspacoFiscal = 'A';
                Assert.Equal(1, enc.podeGuardar());
                Assert.Equal("9999", enc.CabCodigoCliente);
                Assert.Equal(1, enc.GuardarCab());
                Assert.Equal((long)GcoAPIInterfaces.sgEspacoFiscal_0801001.sgAcores, Convert.ToInt64(amb.Sql("SELECT EspFisc FROM EncCB WHERE VRef = '600'", "GCO")));

                enc.LnCodigoArtigo = "ART001";
                enc.LnQuantidade = 1;
                Assert.Equal(1, enc.podeGuardarLn());
                // Dropping EncLn after podeGuardarLn has passed makes the write fail, so
                // GuardarLnh returns 0 even though the line was validated.
                amb.Sql("DROP TABLE EncLn", "GCO");
                Assert.Equal(0, enc.GuardarLnh());
                Principal.TerminarAPI();
            }
        }
    }
}
