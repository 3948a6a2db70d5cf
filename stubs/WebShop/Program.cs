// Stand-in for the web shop's API (see LojaWeb): WebShopStub --port N --chave K --dados loja.json
using System;
using System.Threading;

namespace WebShopStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int porta = 58080;
            string chave = "", dados = "loja.json";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") porta = int.Parse(args[i + 1]);
                else if (args[i] == "--chave") chave = args[i + 1];
                else if (args[i] == "--dados") dados = args[i + 1];
            }
            var loja = new LojaWeb(porta, chave, dados);
            loja.Iniciar();
            Console.WriteLine("Loja web stand-in em http://127.0.0.1:" + loja.Porta + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
