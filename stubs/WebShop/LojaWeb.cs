// Stand-in for the web shop's API: an HTTP server on 127.0.0.1 that serves the shop's new
// customers and orders from a JSON data file (import lists, XML) and keeps what the connector
// exports (POST, JSON or XML; GET returns it as JSON; DELETE forgets it).
// Requests: <DominioWeb><método>?key=<chave>[&id=N][&pagina=N]; a wrong or missing key gives 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Xml.Linq;

namespace WebShopStub
{
    public class LojaWeb
    {
        private readonly HttpListener escuta = new HttpListener();
        private readonly string chave;
        private readonly JsonObject loja;
        private readonly Dictionary<string, List<KeyValuePair<string, JsonObject>>> exportados =
            new Dictionary<string, List<KeyValuePair<string, JsonObject>>>(StringComparer.OrdinalIgnoreCase);

        public int Porta { get; private set; }

        /// <summary>
        /// vPorta 0 takes a free port (see Porta).
        /// </summary>
        public LojaWeb(int vPorta, string vChave, string vDados)
        {
            chave = vChave;
            loja = JsonNode.Parse(File.ReadAllText(vDados)).AsObject();
            if (vPorta == 0)
            {
                var t = new TcpListener(IPAddress.Loopback, 0);
                t.Start();
                vPorta = ((IPEndPoint)t.LocalEndpoint).Port;
                t.Stop();
            }
            Porta = vPorta;
            escuta.Prefixes.Add("http://127.0.0.1:" + Porta + "/");
        }

        public void Iniciar()
        {
            escuta.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext c = escuta.GetContext();
                        try { Responder(c); }
                        catch (Exception e) { Enviar(c.Response, 500, "text/plain", e.Message); }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Parar()
        {
            escuta.Stop();
        }

        /// <summary>
        /// What the shop holds for an export method, in arrival order (a record replaces an earlier
        /// one with the same first field).
        /// </summary>
        public List<JsonObject> Exportados(string vMetodo)
        {
            lock (exportados)
                return exportados.ContainsKey(vMetodo) ? exportados[vMetodo].Select(p => p.Value).ToList() : new List<JsonObject>();
        }

        private void Responder(HttpListenerContext c)
        {
            HttpListenerRequest pedido = c.Request;
            if (pedido.QueryString["key"] != chave)
            {
                Enviar(c.Response, 401, "text/plain", "chave inválida");
                return;
            }
            string metodo = pedido.Url.AbsolutePath.Trim('/');
            long id;
            long.TryParse(pedido.QueryString["id"], out id);
            bool xml = (pedido.AcceptTypes ?? new string[0]).Any(a => a.Contains("xml"));

            if (pedido.HttpMethod == "GET")
            {
                XElement lista = ListaImportacao(metodo, id);
                if (lista != null)
                    Enviar(c.Response, 200, "application/xml", lista.ToString());
                else if (exportados.ContainsKey(metodo))
                    Enviar(c.Response, 200, "application/json", new JsonObject { ["Tabela"] = new JsonArray(Exportados(metodo).Select(o => (JsonNode)o.DeepClone()).ToArray()) }.ToJsonString());
                else
                    Enviar(c.Response, 404, "text/plain", "método desconhecido: " + metodo);
            }
            else if (pedido.HttpMethod == "DELETE")
            {
                lock (exportados) exportados.Remove(metodo);
                Enviar(c.Response, 200, xml ? "application/xml" : "application/json", xml ? "<tabela/>" : "{\"tabela\":[]}");
            }
            else
            {
                string corpo = new StreamReader(pedido.InputStream, pedido.ContentEncoding).ReadToEnd();
                List<JsonObject> registos;
                try { registos = LerRegistos(corpo); }
                catch (Exception e)
                {
                    Enviar(c.Response, 400, "text/plain", e.Message);
                    return;
                }
                var respostas = new List<KeyValuePair<string, string>>();
                lock (exportados)
                {
                    if (!exportados.ContainsKey(metodo)) exportados[metodo] = new List<KeyValuePair<string, JsonObject>>();
                    foreach (JsonObject r in registos)
                    {
                        string codigo = r.Count > 0 ? (string)r.First().Value ?? "" : "";
                        respostas.Add(new KeyValuePair<string, string>(codigo, codigo == "" ? "0" : "1"));
                        if (codigo == "") continue;
                        exportados[metodo].RemoveAll(p => p.Key == codigo);
                        exportados[metodo].Add(new KeyValuePair<string, JsonObject>(codigo, r));
                    }
                }
                if (xml)
                    Enviar(c.Response, 200, "application/xml", new XElement("tabela", respostas.Select(p =>
                        new XElement("item", new XElement("codigo", p.Key), new XElement("status_code", p.Value)))).ToString());
                else
                    Enviar(c.Response, 200, "application/json", new JsonObject { ["tabela"] = new JsonArray(respostas.Select(p =>
                        (JsonNode)new JsonObject { ["codigo"] = p.Key, ["status_code"] = p.Value }).ToArray()) }.ToJsonString());
            }
        }

        /// <summary>
        /// {"Tabela":[{...}]} or &lt;tabela&gt;&lt;item&gt;...&lt;/item&gt;&lt;/tabela&gt;; values kept as text.
        /// </summary>
        private static List<JsonObject> LerRegistos(string vCorpo)
        {
            var lista = new List<JsonObject>();
            vCorpo = vCorpo.Trim();
            if (vCorpo.StartsWith("<"))
            {
                foreach (XElement item in XDocument.Parse(vCorpo).Root.Elements())
                {
                    var o = new JsonObject();
                    foreach (XElement campo in item.Elements()) o[campo.Name.LocalName] = campo.Value;
                    lista.Add(o);
                }
                return lista;
            }
            foreach (JsonNode n in JsonNode.Parse(vCorpo)["Tabela"].AsArray())
            {
                var o = new JsonObject();
                foreach (var campo in n.AsObject()) o[campo.Key] = campo.Value == null ? null : campo.Value.ToString();
                lista.Add(o);
            }
            return lista;
        }

        /// <summary>
        /// The import lists: customers or orders with an id above vId, ascending, as XML.
        /// </summary>
        private XElement ListaImportacao(string vMetodo, long vId)
        {
            switch (vMetodo)
            {
                case "clientesNovos":
                    return new XElement(vMetodo, Acima("clientes", "customer_id", vId).Select(c => Elemento("item", c)));
                case "encomendas":
                    return new XElement(vMetodo, Acima("encomendas", "order_id", vId).Select(e => Elemento("item", e)));
                case "EncCab":
                    return new XElement(vMetodo, Acima("encomendas", "order_id", vId).Select(e =>
                        Elemento("item", e.Where(p => !(p.Value is JsonArray)))));
                case "EncLinhas":
                    return new XElement(vMetodo, Acima("encomendas", "order_id", vId).SelectMany(e =>
                        e["produtos"].AsArray().Select(p => Linha(e, p.AsObject()))));
                default:
                    return null;
            }
        }

        private IEnumerable<JsonObject> Acima(string vLista, string vCampo, long vId)
        {
            return loja[vLista].AsArray().Select(n => n.AsObject()).Where(o => (long)o[vCampo] > vId).OrderBy(o => (long)o[vCampo]);
        }

        /// <summary>
        /// One element per field; an array becomes one child element per item (produto, opcao).
        /// </summary>
        private static XElement Elemento(string vNome, IEnumerable<KeyValuePair<string, JsonNode>> vCampos)
        {
            var e = new XElement(vNome);
            foreach (var campo in vCampos)
            {
                if (campo.Value is JsonArray)
                    foreach (JsonNode item in campo.Value.AsArray())
                        e.Add(Elemento(campo.Key == "produtos" ? "produto" : "opcao", item.AsObject()));
                else
                    e.Add(new XElement(campo.Key, campo.Value == null ? "" : campo.Value.ToString()));
            }
            return e;
        }

        /// <summary>
        /// A flat order line for EncLinhas: the line's fields and its order, colour (first option)
        /// and size (second option) value ids, or 0, ending with reward.
        /// </summary>
        private static XElement Linha(JsonObject vEncomenda, JsonObject vProduto)
        {
            JsonArray opcoes = vProduto["opcoes"] != null ? vProduto["opcoes"].AsArray() : new JsonArray();
            return new XElement("item",
                new XElement("order_product_id", vProduto["order_product_id"].ToString()),
                new XElement("order_id", vEncomenda["order_id"].ToString()),
                new XElement("model", vProduto["model"].ToString()),
                new XElement("name", vProduto["name"].ToString()),
                new XElement("quantity", vProduto["quantity"].ToString()),
                new XElement("price", vProduto["price"].ToString()),
                new XElement("total", vProduto["totalln"].ToString()),
                new XElement("cor", opcoes.Count > 0 ? opcoes[0]["option_value_id"].ToString() : "0"),
                new XElement("tamanho", opcoes.Count > 1 ? opcoes[1]["option_value_id"].ToString() : "0"),
                new XElement("reward", vProduto["reward"].ToString()));
        }

        private static void Enviar(HttpListenerResponse r, int vEstado, string vTipo, string vTexto)
        {
            byte[] b = Encoding.UTF8.GetBytes(vTexto);
            r.StatusCode = vEstado;
            r.ContentType = vTipo + "; charset=utf-8";
            r.ContentLength64 = b.Length;
            r.OutputStream.Write(b, 0, b.Length);
            r.Close();
        }
    }
}
