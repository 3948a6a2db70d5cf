using System;

namespace LibBridetiaConnector
{
    /// <summary>
    /// Dados da aplicação: a versão é a da biblioteca (assembly).
    /// </summary>
    public static class Aplicacao
    {
        public static Version Version
        {
            get { return typeof(Aplicacao).Assembly.GetName().Version; }
        }
    }
}
