/*
 * Tests the library classes that need no SQL server: Retail, which turns an XML file of shop
 * records into the ERP interface file, and the ListWriteJson and SerializableList code lists.
 * Config is static, so each Retail test first calls PastaRetail, which points Config at a fresh
 * temp folder and creates the interface folder that Retail delivers into. Retail then takes
 * LerFicheiro for each file and class, and Terminar last, which writes ServiSCP_V_S.txt; the
 * empty-file test checks that nothing is delivered when no record was read.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using LibBridetiaConnector;
using Xunit;

namespace BridetiaConnector.Tests
{
    /// <summary>
    /// As classes públicas da biblioteca que não precisam de servidor.
    /// </summary>
    public class BibliotecaTests
    {
        /// <summary>
        /// Pasta local do perfil "Teste" e a pasta de interface do ERP (Config.ErpApi).
        /// </summary>
        private static string PastaRetail()
        {
            // NovaPasta also switches the culture to pt-PT, so the number and date formats match
            // those the program expects.
            string pasta = Ambiente.NovaPasta();
            Config.PathLocal = pasta;
            Config.Perfil = "Teste";
            // The interface folder lives inside the fresh temp folder, so files left there by
            // earlier tests can't make the empty-folder assertion fail.
            Config.ErpApi = Path.Combine(pasta, "interface");
            Directory.CreateDirectory(Config.ErpApi);
            return pasta;
        }

        [Fact]
        public void RetailEscreveClinPorClienteNovoEEntregaNaPastaInterface()
        {
            string pasta = PastaRetail();
            string xml = Path.Combine(pasta, "clientes.xml");
            File.WriteAllText(xml, "<clientesNovos>" +
                "<item><codigo>7</codigo><nome>Ana</nome><nif>512345678</nif><email>ana@x.pt</email><exportado>0</exportado></item>" +
                "<item><codigo>8</codigo><nome>Rui</nome><nif>212345678</nif><condpag>30D</condpag><exportado>0</exportado></item>" +
                "<item><codigo>9</codigo><nome>Eva</nome><exportado>0</exportado></item>" +
                "</clientesNovos>");

            var retail = new Retail(false, "1", false, "2");
            retail.RtlPaymentID = "PP";
            retail.RtlSalesmanID = "V1";
            retail.RtlCarrierID = "CTT";
            // The second argument must match the XML root element; a name that doesn't match makes
            // LerFicheiro return false, as the empty-file test shows with "Encomenda".
            Assert.True(retail.LerFicheiro(xml, "clientesNovos"));
            Assert.True(retail.Terminar());

            string[] linhas = File.ReadAllLines(Path.Combine(Config.ErpApi, "ServiSCP_V_S.txt"));
            Assert.Equal(3, linhas.Length);
            Assert.Equal("\u0002A|CLIN|7|Ana||||512345678|0||||||PP|ana@x.pt|0||V1|CTT|0|1|2\u0003", linhas[0]);
            Assert.EndsWith("|30D||0||V1|CTT|0|1|1\u0003", linhas[1]);
            // The last field differs per record: 2 for Ana (NIF and email), 1 for Rui (NIF only),
            // 0 for Eva (neither).
            Assert.EndsWith("|1|0\u0003", linhas[2]);
            // ackClientes keeps each customer code in the order the records were read.
            Assert.Equal(new List<string> { "7", "8", "9" }, retail.ackClientes);
        }

        [Fact]
        public void RetailSemRegistosNaoEntregaFicheiro()
        {
            string pasta = PastaRetail();
            string xml = Path.Combine(pasta, "vazio.xml");
            File.WriteAllText(xml, "<clientesNovos></clientesNovos>");

            var retail = new Retail(false, "1", false, "2");
            Assert.True(retail.LerFicheiro(xml, "clientesNovos"));
            Assert.False(retail.LerFicheiro(xml, "Encomenda"));
            // Terminar still returns true when there is nothing to deliver.
            Assert.True(retail.Terminar());
            Assert.Empty(Directory.GetFiles(Config.ErpApi));
        }

        [Fact]
        public void ListasDeCodigosViramPedidoJsonEXml()
        {
            var json = new ListWriteJson();
            json.Lista = new List<string> { " A1 ", "B2" };
            // serializeJson trims each code, so " A1 " is sent as "A1", and then empties Lista.
            string texto = json.serializeJson();
            Assert.True(json.ComDados);
            // Spaces and line breaks are removed before comparing, so the test does not depend on
            // indentation.
            Assert.Equal("{\"request\":[{\"codigo\":\"A1\"},{\"codigo\":\"B2\"}]}", texto.Replace(" ", "").Replace("\r", "").Replace("\n", ""));
            Assert.Empty(json.Lista);

            var xml = new SerializableList();
            xml.Lista = new List<string> { "A1 " };
            var sw = new StringWriter();
            new XmlSerializer(typeof(SerializableList)).Serialize(sw, xml);
            Assert.Contains("<request><item><codigo>A1</codigo></item></request>", sw.ToString().Replace(" ", "").Replace("\r", "").Replace("\n", ""));
            Assert.True(xml.ComDados);

            var semLista = new SerializableList();
            new XmlSerializer(typeof(SerializableList)).Serialize(new StringWriter(), semLista);
            // Serializing with no list does not throw; it leaves the reason in UltErro.
            Assert.NotEqual("", semLista.UltErro);
        }
    }
}
