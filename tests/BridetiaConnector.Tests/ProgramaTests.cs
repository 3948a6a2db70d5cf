using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace BridetiaConnector.Tests
{
    public class ProgramaTests
    {
        /// <summary>
        /// Corre o programa compilado (dotnet BridetiaConnectorCmd.dll) numa cópia da pasta dele,
        /// com ou sem config.ini, e devolve o código de saída.
        /// </summary>
        public static int CorrerPrograma(string vConfigIni, params string[] vArgs)
        {
            string origem = Path.GetDirectoryName(Assembly.Load("BridetiaConnectorCmd").Location);
            string pasta = Ambiente.NovaPasta();
            foreach (string f in Directory.GetFiles(origem))
                if (f.EndsWith(".dll") || f.EndsWith(".json"))
                    File.Copy(f, Path.Combine(pasta, Path.GetFileName(f)));
            if (vConfigIni != null)
                File.WriteAllText(Path.Combine(pasta, "config.ini"), vConfigIni);
            var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = pasta, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(pasta, "BridetiaConnectorCmd.dll"));
            foreach (string a in vArgs) psi.ArgumentList.Add(a);
            using (var p = Process.Start(psi))
            {
                p.WaitForExit(120000);
                return p.ExitCode;
            }
        }

        [Fact]
        public void SemConfigIniTerminaComCodigo1()
        {
            Assert.Equal(1, CorrerPrograma(null));
        }
    }
}
