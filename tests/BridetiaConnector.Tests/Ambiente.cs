using System;
using System.Globalization;
using System.IO;
using Xunit;

// As definições (Config) são estáticas: os testes não correm em paralelo.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridetiaConnector.Tests
{
    /// <summary>
    /// Cultura portuguesa (o programa foi escrito para Windows em português) e uma pasta temporária.
    /// </summary>
    public static class Ambiente
    {
        public static string NovaPasta()
        {
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-PT");
            string pasta = Path.Combine(Path.GetTempPath(), "bridetia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return pasta + Path.DirectorySeparatorChar;
        }
    }
}
