/*
 * Runs the built console program as a separate dotnet process from a fresh copy of its output
 * folder, and checks each startup outcome by its exit code. With no config.ini the code is 1; a
 * changed database version row gives 2; no active profile gives 3; the sample data, run through to
 * licensing, gives 4. Each test after the first opens an Ambiente in a using block, may alter its
 * database with Sql, and passes its ConfigIni text to CorrerPrograma, which writes it into the
 * copied folder.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace BridetiaConnector.Tests
{
    /// <summary>
    /// As verificações de arranque do programa compilado, pela ordem dos códigos de saída.
    /// </summary>
    public class ProgramaTests
    {
        /// <summary>
        /// Corre o programa compilado (dotnet BridetiaConnectorCmd.dll) numa cópia da pasta dele,
        /// com ou sem config.ini, e devolve o código de saída.
        /// </summary>
        public static int CorrerPrograma(string vConfigIni, params string[] vArgs)
        {
            // The source folder is wherever the referenced BridetiaConnectorCmd assembly was
            // loaded from, so the test runs the build that this test project references.
            string origem = Path.GetDirectoryName(Assembly.Load("BridetiaConnectorCmd").Location);
            string pasta = Ambiente.NovaPasta();
            // Every file is copied with its subfolder layout kept through the relative path. Any
            // config.ini in the build output, at any depth, is skipped so the test alone decides
            // whether one exists.
            foreach (string f in Directory.GetFiles(origem, "*", SearchOption.AllDirectories))
            {
                string destino = Path.Combine(pasta, Path.GetRelativePath(origem, f));
                Directory.CreateDirectory(Path.GetDirectoryName(destino));
                if (Path.GetFileName(f) != "config.ini")
                    File.Copy(f, destino);
            }
            // A null vConfigIni leaves the copy with no config.ini at all, which is the case that
            // exit code 1 checks.
            if (vConfigIni != null)
                File.WriteAllText(Path.Combine(pasta, "config.ini"), vConfigIni);
            // ArgumentList passes each argument on its own, so values containing spaces need no
            // quoting.
            var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = pasta, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(pasta, "BridetiaConnectorCmd.dll"));
            foreach (string a in vArgs) psi.ArgumentList.Add(a);
            using (var p = Process.Start(psi))
            {
                // Waits at most 120000 ms, that is two minutes, for the program to finish.
                p.WaitForExit(120000);
                return p.ExitCode;
            }
        }

        [Fact]
        public void SemConfigIniTerminaComCodigo1()
        {
            Assert.Equal(1, CorrerPrograma(null));
        }

        [Fact]
        public void DadosDeExemploTerminamNaLicencaComCodigo4()
        {
            using (var amb = new Ambiente())
            {
                Assert.Equal(4, CorrerPrograma(amb.ConfigIni, "1", "T", "ART"));
            }
        }

        [Fact]
        public void OutraVersaoDaBaseTerminaComCodigo2()
        {
            using (var amb = new Ambiente())
            {
                amb.Sql("UPDATE dbo.TabVersao SET Versao = '1.0.2'");
                Assert.Equal(2, CorrerPrograma(amb.ConfigIni));
            }
        }

        [Fact]
        public void SemPerfilAtivoTerminaComCodigo3()
        {
            using (var amb = new Ambiente())
            {
                amb.Sql("UPDATE dbo.TabConfig SET Ativo = 0");
                Assert.Equal(3, CorrerPrograma(amb.ConfigIni));
            }
        }
    }
}
