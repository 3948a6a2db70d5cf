using System;

namespace BridetiaConnectorCmd
{
    class Program
    {
        static void Main(string[] args)
        {

            String paramClasOper = "";
            String paramDados = "";
            String paramOper = "0";
            int vargr;
            int VarGrupo = 0;
            string vClass;
            string vGrup;
            bool rOk;
            bool rErr;
            LibBridetiaConnector.BridetiaConnectDriver BridetiaDriver;
            

            /************************************************************************************************************************
            '** Modo de chamada: BridetiaConnectorCmd <operacao> <tipo> <parametro>
            '** Operacao: Verificar qual operação deve ser realizada. Exemplos:
            '*                                      Valor 0: Executa a exportação e a importação
            '*                                      Valor 1: Executa a exportação
            '*                                      Valor 2: Executa a importação
            '** Tipo: "T" indica que o parametro é um grupo, outro valor indica que é uma classe.
            '*                                      Ou pode receber tipo vazio se, neste caso, serão executadas todas as operações
            '*                                      sem classe ou grupos definidos.
            '** Parametro: Classe ou grupo a processar.
            '* Troca de Código de Retorno
            '* 00-Sucesso
            '* 01-Erro – Inicializar Bridetia
            '* 02-Erro – Identificar Versao
            '* 03-Erro – Verificar Empresa/Perfil Ativo – Mais que 1
            '* 04-Erro – Licença: Perfil&WebService Vazias
            '* 05-Erro – Verificar na Licença Expirado
            '* 06-Erro – Verificar na Licença WS Ativo
            '* 07-Erro – Confirmar Perfil na Licença
            '* 10-Erro – Máximo de parametros excedido
            '* 11-Erro – Param. Tarefa
            '* 12-Erro – Verifica se é só números
            '* 13-Erro – Operação inválida
            '* 14-Erro – Operação inválida
            '* 15-Erro – Exportação/Importação
            '********************************************************************************************************************/

            bool rAus = LibBridetiaConnector.Config.inicializar();
            // Each start-up check below exits with its own code, in order 1 to 7, so the first
            // failing check decides the exit code and later checks never run.
            if (!rAus)
            {
                Environment.Exit(1);
            }

            rAus = LibBridetiaConnector.Config.VersaoBD();
            if (!rAus)
            {
                Environment.Exit(2);
            }

            rAus = LibBridetiaConnector.Config.PerfilAtivo();
            if (!rAus)
            {
                Environment.Exit(3);
            }
            
            rAus = LibBridetiaConnector.Licenca.LicencaOk();
            if (!rAus)
            {
                Environment.Exit(4);
            }

            rAus = LibBridetiaConnector.Licenca.CheckLic();
            if (!rAus)
            {
                Environment.Exit(5);
            }

            // Unlike the earlier checks, this one compares the licence field against 1 instead of
            // calling a method; any other value exits with 6.
            rAus = LibBridetiaConnector.Licenca.errlicws==1;
            if (!rAus)
            {
                Environment.Exit(6);
            }

            // Validar PerfilWS Ativo
            rAus = LibBridetiaConnector.Config.WebServico.Equals(LibBridetiaConnector.Licenca.ChaveApi);
            if (!rAus)
            {
                Environment.Exit(7);
            }

            vargr = 0;
            // Arguments are positional: operation, type, parameter. Missing ones keep their
            // defaults, so no arguments means operation "0" with no type.
            foreach (var argumento in args)
            {
                if (vargr == 0)
                {
                    paramOper = argumento;
                }
                else
                {
                    if (vargr == 1)
                    {
                        paramClasOper = argumento;
                    }
                    else
                    {
                        paramDados = argumento;
                    }
                }
                vargr = vargr + 1;
            }

            // Checked after the loop, so with four or more arguments the third and later ones have
            // already been written into paramDados before exiting with 10.
            if (vargr > 3)
            {
                // retorno 10 parametros acima de 3
                Environment.Exit(10);
            }

            // Validar operação a realizar
            if (string.IsNullOrEmpty(paramOper))
            {
                // retorno 11 Param. Tarefa vazio
                Environment.Exit(11);
            }
            else
            {
                VarGrupo = 0;
                // TryParse accepts a sign and surrounding whitespace, so " 2" and "-1" pass; "-1"
                // later ends in exit 13.
                rOk = int.TryParse(paramOper, out VarGrupo);
                if (!rOk)
                {
                    // retorno 12 Param. Tarefa não numérico
                    Environment.Exit(12);
                }
            }

            // Validar operação a realizar
            vGrup = "";
            vClass = "";
            if (!string.IsNullOrEmpty(paramClasOper))
            {
                // With a type present, VarGrupo is overwritten by the existence lookup, so the
                // numeric operation parsed from the first argument no longer selects the step;
                // only the lookup result does (1 export, 2 import, 0 both, negative exit 13).
                if (paramClasOper.Equals("T"))
                {  /** grupo **/
                    VarGrupo = LibBridetiaConnector.Config.GrupoExiste(paramDados);
                    if (VarGrupo > 0)
                        vGrup = paramDados;
                }
                else
                {
                    VarGrupo = LibBridetiaConnector.Config.ClasseExiste(paramDados);
                    if (VarGrupo > 0)
                        vClass = paramDados;
                }
            }
            else
            {   /** execução painel/Serveiço de todos os grupos **/
                // Reached only with no type argument, so VarGrupo still holds the parsed
                // operation; 0 skips the lookup and runs both export and import for all groups and
                // classes.
                if (VarGrupo > 0)
                {
                    rAus = LibBridetiaConnector.Config.OperExiste(VarGrupo.ToString());
                    if (!rAus)
                    {
                        Environment.Exit(14);
                        return;
                    }
                }
            }

            // A negative value here comes either from a negative first argument or from a
            // group/class lookup result; both end with exit 13.
            if (VarGrupo < 0)
            {
                Environment.Exit(13);
            }
            else
            { // 0 execução manual execução todos os grupos ou outra int = opção a ser realizada no grupo

                rErr = false;
                rOk = true;
                BridetiaDriver = new LibBridetiaConnector.BridetiaConnectDriver(false, false, false, "Importação ou Exportação Dados ERP");
                BridetiaDriver.UrlParam = "";

                // paramOper vem do ERP ou do Manual
                // vGrup paramGrupo vem do ERP
                if ( (VarGrupo == 0) || (VarGrupo == 1) )
                {

                    // Each step runs only if the previous one returned true; the import chain
                    // overwrites rErr from the export chain, so the two chains do not depend on
                    // each other.
                    rErr = BridetiaDriver.ExecExportacao(vGrup, vClass, "", "", "");
                    if (rErr)
                        rErr = BridetiaDriver.IntFichRespostas("1", vClass, "", true);
                    if (!rErr) rOk = false;
                }

                if ( (VarGrupo == 0) || (VarGrupo == 2) )
                {
                    rErr = BridetiaDriver.ExecImportacao(vGrup, vClass, "", "", "");
                    if (rErr)
                        rErr = BridetiaDriver.IntFichDadosERP("2", "", "");
                    if (rErr)
                        rErr = BridetiaDriver.IntFichRespostas("3", vClass, "", false);
                    if (!rErr) rOk = false;
                }

                // Closes the driver after whichever chains ran; its result is not used. A failed
                // step in either chain ends with exit code 15, otherwise the exit code is 0.
                rErr = BridetiaDriver.FecharBdDriver();
                if (!rOk) Environment.Exit(15);

            }
        }
    }
}
