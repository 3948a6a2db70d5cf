// Stand-in for SQL Server (see ServidorSql): SqlServerStub --port N --dados <pasta> [--script Catalogo=ficheiro.sql ...]
using System;
using System.Threading;

namespace SqlServerStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int porta = 1433;
            string dados = "dados";
            var scripts = new System.Collections.Generic.List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") porta = int.Parse(args[i + 1]);
                else if (args[i] == "--dados") dados = args[i + 1];
                else if (args[i] == "--script") scripts.Add(args[i + 1]);
            }
            foreach (string s in scripts)
            {
                int igual = s.IndexOf('=');
                Catalogo.CorrerScript(dados, s.Substring(0, igual), s.Substring(igual + 1));
            }
            var servidor = new ServidorSql(dados, porta);
            servidor.Iniciar();
            Console.WriteLine("SQL Server stand-in em 127.0.0.1:" + servidor.Porta);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
