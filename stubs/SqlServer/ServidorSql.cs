// Stand-in for SQL Server: a TDS 7.4 server on 127.0.0.1 over SQLite catalogs (Catalogo), enough
// for System.Data.SqlClient: PRELOGIN (no encryption), LOGIN7, SQL batches and RPC (stored
// procedures and sp_executesql, with output parameters). Errors come back as ERROR tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    public class ServidorSql
    {
        private readonly string dados;
        private readonly TcpListener escuta;
        private static readonly Encoding Cp1252;
        private static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        static ServidorSql()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Cp1252 = Encoding.GetEncoding(1252);
        }

        public int Porta { get { return ((IPEndPoint)escuta.LocalEndpoint).Port; } }

        /// <summary>
        /// vPorta 0 takes a free port (see Porta).
        /// </summary>
        public ServidorSql(string vDados, int vPorta)
        {
            dados = vDados;
            Directory.CreateDirectory(dados);
            escuta = new TcpListener(IPAddress.Loopback, vPorta);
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
                        TcpClient cliente = escuta.AcceptTcpClient();
                        new Thread(() => Sessao(cliente)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Parar()
        {
            escuta.Stop();
        }

        private class Parametro
        {
            public string Nome;
            public bool Saida;
            public byte Tipo;
            public int Tamanho;
            public byte Precisao;
            public byte Escala;
            public byte[] Colacao;
            public object Valor;
        }

        private void Sessao(TcpClient cliente)
        {
            Catalogo catalogo = null;
            try
            {
                using (cliente)
                {
                    Stream s = cliente.GetStream();
                    while (true)
                    {
                        byte tipo;
                        byte[] pedido = LerMensagem(s, out tipo);
                        if (pedido == null) break;
                        var resposta = new MemoryStream();
                        var w = new BinaryWriter(resposta);
                        if (tipo == 0x12)
                            PreLogin(w);
                        else if (tipo == 0x10)
                            catalogo = Login(pedido, w);
                        else if (tipo == 0x06)
                            Done(w, 0xFD, 0x20, 0, 0);
                        else
                        {
                            try
                            {
                                // Only prelogin, login, attention, SQL batch and RPC packets are
                                // served. A transaction manager request (type 0x0E), which
                                // SqlClient sends for BeginTransaction, Commit and Rollback, gets
                                // the error reply that SQL Server would not give.
                                if (tipo == 0x01) Lote(catalogo, pedido, w);
                                else if (tipo == 0x03) Rpc(catalogo, pedido, w);
                                else throw new InvalidOperationException("Pedido TDS não suportado: " + tipo);
                            }
                            catch (Exception e)
                            {
                                resposta.SetLength(0);
                                // Every failure here is reported as error 50000 with severity 16,
                                // whatever its cause, including a missing procedure.
                                // SqlException.Number therefore never carries SQL Server's
                                // specific error number for batches and RPC.
                                Erro(w, 50000, e.Message);
                            }
                        }
                        w.Flush();
                        Enviar(s, resposta.ToArray());
                        if (tipo == 0x10 && catalogo == null) break;
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                if (catalogo != null) catalogo.Dispose();
            }
        }

        private static byte[] LerMensagem(Stream s, out byte tipo)
        {
            var dadosMsg = new MemoryStream();
            tipo = 0;
            while (true)
            {
                byte[] cab = LerBytes(s, 8);
                if (cab == null) return null;
                tipo = cab[0];
                int tamanho = (cab[2] << 8) | cab[3];
                byte[] corpo = LerBytes(s, tamanho - 8);
                if (corpo == null) return null;
                dadosMsg.Write(corpo, 0, corpo.Length);
                if ((cab[1] & 0x01) != 0) return dadosMsg.ToArray();
            }
        }

        private static byte[] LerBytes(Stream s, int n)
        {
            var b = new byte[n];
            int lidos = 0;
            while (lidos < n)
            {
                int r = s.Read(b, lidos, n - lidos);
                if (r <= 0) return null;
                lidos += r;
            }
            return b;
        }

        private static void Enviar(Stream s, byte[] dadosResp)
        {
            int pos = 0;
            byte pacote = 1;
            do
            {
                int n = Math.Min(4096 - 8, dadosResp.Length - pos);
                bool ultimo = pos + n >= dadosResp.Length;
                var cab = new byte[] { 0x04, (byte)(ultimo ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, pacote++, 0 };
                s.Write(cab, 0, 8);
                s.Write(dadosResp, pos, n);
                pos += n;
            } while (pos < dadosResp.Length);
            s.Flush();
        }

        private static void PreLogin(BinaryWriter w)
        {
            // VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID, MARS; then the data.
            byte[][] opcoes = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int pos = opcoes.Length * 5 + 1;
            for (int i = 0; i < opcoes.Length; i++)
            {
                w.Write((byte)i);
                w.Write((byte)(pos >> 8)); w.Write((byte)pos);
                w.Write((byte)(opcoes[i].Length >> 8)); w.Write((byte)opcoes[i].Length);
                pos += opcoes[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] o in opcoes) w.Write(o);
        }

        private Catalogo Login(byte[] p, BinaryWriter w)
        {
            // Only the database name is read from LOGIN7, and the user name and password are never
            // checked. An empty database name fails with 4060 rather than opening the login's
            // default database.
            int pos = BitConverter.ToUInt16(p, 68);
            int tam = BitConverter.ToUInt16(p, 70);
            string bd = Encoding.Unicode.GetString(p, pos, tam * 2);
            if (!Catalogo.Existe(dados, bd))
            {
                Erro(w, 4060, "Cannot open database \"" + bd + "\" requested by the login. The login failed.");
                return null;
            }
            var cat = new Catalogo(Catalogo.Ficheiro(dados, bd));
            EnvChange(w, 1, Unicode(bd), Unicode("master"));
            EnvChange(w, 7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[0]);
            // The packet size is reported as 4096 whatever size the client asked for, and Enviar
            // always splits replies at that size.
            EnvChange(w, 4, Unicode("4096"), Unicode("4096"));
            byte[] nome = Unicode("SqlServerStub");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + nome.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)(nome.Length / 2)); w.Write(nome);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            Done(w, 0xFD, 0, 0, 0);
            return cat;
        }

        private static byte[] Unicode(string s)
        {
            return Encoding.Unicode.GetBytes(s);
        }

        private static void EnvChange(BinaryWriter w, byte tipo, byte[] novo, byte[] antigo)
        {
            bool texto = tipo != 7;
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + novo.Length + 1 + antigo.Length));
            w.Write(tipo);
            w.Write((byte)(texto ? novo.Length / 2 : novo.Length)); w.Write(novo);
            w.Write((byte)(texto ? antigo.Length / 2 : antigo.Length)); w.Write(antigo);
        }

        private static void Done(BinaryWriter w, byte token, ushort estado, ushort comando, long linhas)
        {
            w.Write(token);
            w.Write(estado);
            w.Write(comando);
            w.Write(linhas);
        }

        private static void Erro(BinaryWriter w, int numero, string texto)
        {
            byte[] msg = Unicode(texto);
            byte[] servidor = Unicode("SqlServerStub");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + msg.Length + 1 + servidor.Length + 1 + 4));
            w.Write(numero);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)(msg.Length / 2)); w.Write(msg);
            w.Write((byte)(servidor.Length / 2)); w.Write(servidor);
            w.Write((byte)0);
            w.Write(1);
            Done(w, 0xFD, 0x02, 0, 0);
        }

        private static void Lote(Catalogo cat, byte[] p, BinaryWriter w)
        {
            int ini = BitConverter.ToInt32(p, 0);
            string sql = Encoding.Unicode.GetString(p, ini, p.Length - ini);
            int afetadas;
            var resultados = cat.Executar(sql, new Dictionary<string, object>(), out afetadas);
            Resultados(w, resultados, 0xFD, afetadas, true);
        }

        private static void Resultados(BinaryWriter w, List<Resultado> resultados, byte token, int afetadas, bool fim)
        {
            foreach (Resultado r in resultados)
            {
                EscreverResultado(w, r);
                Done(w, token, 0x10 | 0x01, 0xC1, r.Linhas.Count);
            }
            if (fim || afetadas >= 0)
                Done(w, token, (ushort)(afetadas >= 0 ? 0x10 : 0), 0xC3, Math.Max(afetadas, 0));
        }

        private void Rpc(Catalogo cat, byte[] p, BinaryWriter w)
        {
            var r = new BinaryReader(new MemoryStream(p));
            r.BaseStream.Position = r.ReadInt32();
            ushort tamNome = r.ReadUInt16();
            string proc = null;
            int idProc = 0;
            if (tamNome == 0xFFFF) idProc = r.ReadUInt16();
            else proc = Encoding.Unicode.GetString(r.ReadBytes(tamNome * 2));
            r.ReadUInt16();
            var parametros = new List<Parametro>();
            while (r.BaseStream.Position < r.BaseStream.Length)
                parametros.Add(LerParametro(r));

            var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            int afetadas;
            List<Resultado> resultados;
            // Of the system procedures called by id, only sp_executesql (id 10) runs, and its
            // second parameter, the declaration list, is skipped. Any other id, such as
            // sp_prepexec, ends in the error reply.
            if (proc == null && idProc == 10)
            {
                for (int i = 2; i < parametros.Count; i++) valores[parametros[i].Nome] = parametros[i].Valor;
                resultados = cat.Executar((string)parametros[0].Valor, valores, out afetadas);
            }
            else if (proc != null)
            {
                foreach (Parametro par in parametros) valores[par.Nome] = par.Valor;
                resultados = cat.ExecutarProcedimento(proc, valores, out afetadas);
            }
            else
                throw new InvalidOperationException("Procedimento do sistema não suportado: " + idProc);

            Resultados(w, resultados, 0xFF, afetadas, false);
            w.Write((byte)0x79);
            // The return status is always 0, not the procedure's RETURN value as SQL Server sends
            // it.
            w.Write(0);
            for (int i = 0; i < parametros.Count; i++)
            {
                Parametro par = parametros[i];
                if (!par.Saida) continue;
                par.Valor = valores[par.Nome];
                byte[] nome = Unicode(par.Nome);
                w.Write((byte)0xAC);
                w.Write((ushort)i);
                w.Write((byte)(nome.Length / 2)); w.Write(nome);
                w.Write((byte)0x01);
                w.Write(0);
                w.Write((ushort)0x01);
                EscreverTipo(w, par);
                EscreverValor(w, par);
            }
            Done(w, 0xFE, 0, 0, 0);
        }

        private static Parametro LerParametro(BinaryReader r)
        {
            var par = new Parametro();
            par.Nome = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            par.Saida = (r.ReadByte() & 0x01) != 0;
            par.Tipo = r.ReadByte();
            switch (par.Tipo)
            {
                case 0xE7:
                case 0xA7:
                case 0xEF:
                case 0xAF:
                    par.Tamanho = r.ReadUInt16();
                    par.Colacao = r.ReadBytes(5);
                    Encoding cod = (par.Tipo == 0xE7 || par.Tipo == 0xEF) ? Encoding.Unicode : Cp1252;
                    byte[] b = par.Tamanho == 0xFFFF ? LerPlp(r) : LerUsVar(r);
                    par.Valor = b == null ? null : cod.GetString(b);
                    break;
                case 0x63:
                case 0x23:
                    par.Tamanho = r.ReadInt32();
                    par.Colacao = r.ReadBytes(5);
                    int n = r.ReadInt32();
                    par.Valor = n < 0 ? null : (par.Tipo == 0x63 ? Encoding.Unicode : Cp1252).GetString(r.ReadBytes(n));
                    break;
                case 0x6C:
                case 0x6A:
                    par.Tamanho = r.ReadByte();
                    par.Precisao = r.ReadByte();
                    par.Escala = r.ReadByte();
                    int tn = r.ReadByte();
                    if (tn > 0)
                    {
                        bool positivo = r.ReadByte() == 1;
                        byte[] mag = r.ReadBytes(tn - 1);
                        // A magnitude beyond decimal's range of about 28 digits throws
                        // OverflowException, while SQL Server accepts decimal values of up to 38
                        // digits.
                        var inteiro = new System.Numerics.BigInteger(mag, true);
                        decimal d = (decimal)inteiro / (decimal)Math.Pow(10, par.Escala);
                        par.Valor = positivo ? d : -d;
                    }
                    break;
                default:
                    par.Tamanho = r.ReadByte();
                    int t = r.ReadByte();
                    // Non-null values of types missing from LerFixo, such as uniqueidentifier, end
                    // in an error, where SQL Server accepts them.
                    if (t > 0) par.Valor = LerFixo(par.Tipo, r.ReadBytes(t));
                    break;
            }
            return par;
        }

        private static byte[] LerUsVar(BinaryReader r)
        {
            ushort n = r.ReadUInt16();
            return n == 0xFFFF ? null : r.ReadBytes(n);
        }

        private static byte[] LerPlp(BinaryReader r)
        {
            ulong total = r.ReadUInt64();
            if (total == ulong.MaxValue) return null;
            var m = new MemoryStream();
            int pedaco;
            while ((pedaco = r.ReadInt32()) > 0) m.Write(r.ReadBytes(pedaco), 0, pedaco);
            return m.ToArray();
        }

        private static object LerFixo(byte tipo, byte[] b)
        {
            switch (tipo)
            {
                case 0x26:
                    if (b.Length == 1) return (long)b[0];
                    if (b.Length == 2) return (long)BitConverter.ToInt16(b, 0);
                    if (b.Length == 4) return (long)BitConverter.ToInt32(b, 0);
                    return BitConverter.ToInt64(b, 0);
                case 0x68:
                    return b[0] != 0;
                case 0x6D:
                    return b.Length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                case 0x6E:
                    if (b.Length == 4) return BitConverter.ToInt32(b, 0) / 10000m;
                    return (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
                case 0x6F:
                    if (b.Length == 4) return Base1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    return Base1900.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
                default:
                    throw new InvalidOperationException("Tipo de parâmetro TDS não suportado: " + tipo);
            }
        }

        private static void EscreverTipo(BinaryWriter w, Parametro par)
        {
            w.Write(par.Tipo);
            switch (par.Tipo)
            {
                case 0xE7:
                case 0xA7:
                case 0xEF:
                case 0xAF:
                    w.Write((ushort)par.Tamanho);
                    w.Write(par.Colacao);
                    break;
                case 0x6C:
                case 0x6A:
                    w.Write((byte)par.Tamanho); w.Write(par.Precisao); w.Write(par.Escala);
                    break;
                default:
                    w.Write((byte)par.Tamanho);
                    break;
            }
        }

        private static void EscreverValor(BinaryWriter w, Parametro par)
        {
            object v = par.Valor is DBNull ? null : par.Valor;
            switch (par.Tipo)
            {
                case 0xE7:
                case 0xA7:
                case 0xEF:
                case 0xAF:
                    byte[] b = v == null ? null : ((par.Tipo == 0xE7 || par.Tipo == 0xEF) ? Encoding.Unicode : Cp1252).GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                    if (par.Tamanho == 0xFFFF) EscreverPlp(w, b);
                    else if (b == null) w.Write((ushort)0xFFFF);
                    else { w.Write((ushort)b.Length); w.Write(b); }
                    break;
                case 0x26:
                    if (v == null) { w.Write((byte)0); break; }
                    long n = Convert.ToInt64(v, CultureInfo.InvariantCulture);
                    w.Write((byte)par.Tamanho);
                    if (par.Tamanho == 1) w.Write((byte)n);
                    else if (par.Tamanho == 2) w.Write((short)n);
                    else if (par.Tamanho == 4) w.Write((int)n);
                    else w.Write(n);
                    break;
                default:
                    EscreverCelula(w, par.Tipo == 0x68 ? "BIT" : par.Tipo == 0x6D ? "FLOAT" : par.Tipo == 0x6E ? "MONEY" : par.Tipo == 0x6F ? "DATETIME" : "NULO", v);
                    break;
            }
        }

        private static void EscreverPlp(BinaryWriter w, byte[] b)
        {
            if (b == null) { w.Write(ulong.MaxValue); return; }
            w.Write((ulong)b.Length);
            if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
            w.Write(0);
        }

        private static void EscreverResultado(BinaryWriter w, Resultado r)
        {
            w.Write((byte)0x81);
            w.Write((ushort)r.Colunas.Count);
            foreach (Coluna c in r.Colunas)
            {
                // Every column is sent as nullable with user type 0, whatever its NOT NULL
                // constraint.
                w.Write(0);
                w.Write((ushort)0x01);
                switch (c.Tipo)
                {
                    case "INT": w.Write((byte)0x26); w.Write((byte)4); break;
                    case "BIGINT": w.Write((byte)0x26); w.Write((byte)8); break;
                    case "SMALLINT": w.Write((byte)0x26); w.Write((byte)2); break;
                    case "TINYINT": w.Write((byte)0x26); w.Write((byte)1); break;
                    case "BIT": w.Write((byte)0x68); w.Write((byte)1); break;
                    case "FLOAT": w.Write((byte)0x6D); w.Write((byte)8); break;
                    case "MONEY": w.Write((byte)0x6E); w.Write((byte)8); break;
                    case "DATETIME": w.Write((byte)0x6F); w.Write((byte)8); break;
                    // Text columns are always declared nvarchar(max) with this fixed collation,
                    // where SQL Server sends each column's declared length and its own collation.
                    default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
                }
                byte[] nome = Unicode(c.Nome);
                w.Write((byte)(nome.Length / 2)); w.Write(nome);
            }
            foreach (object[] linha in r.Linhas)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < linha.Length; i++)
                    EscreverCelula(w, r.Colunas[i].Tipo, linha[i] is DBNull ? null : linha[i]);
            }
        }

        private static void EscreverCelula(BinaryWriter w, string tipo, object v)
        {
            object t = Catalogo.Tipado(v, tipo);
            if (t is DBNull)
            {
                if (tipo == "NVARCHAR") EscreverPlp(w, null);
                else w.Write((byte)0);
                return;
            }
            switch (tipo)
            {
                case "INT": w.Write((byte)4); w.Write((int)t); break;
                case "BIGINT": w.Write((byte)8); w.Write((long)t); break;
                case "SMALLINT": w.Write((byte)2); w.Write((short)t); break;
                case "TINYINT": w.Write((byte)1); w.Write((byte)t); break;
                case "BIT": w.Write((byte)1); w.Write((byte)((bool)t ? 1 : 0)); break;
                case "FLOAT": w.Write((byte)8); w.Write((double)t); break;
                case "MONEY":
                    long m = (long)Math.Round((decimal)t * 10000m);
                    w.Write((byte)8); w.Write((int)(m >> 32)); w.Write((uint)m);
                    break;
                case "DATETIME":
                    DateTime d = (DateTime)t;
                    w.Write((byte)8);
                    w.Write((d.Date - Base1900).Days);
                    w.Write((uint)Math.Round((d - d.Date).TotalMilliseconds * 3 / 10));
                    break;
                case "NVARCHAR":
                    EscreverPlp(w, Unicode((string)t));
                    break;
                default:
                    w.Write((byte)0);
                    break;
            }
        }
    }
}
