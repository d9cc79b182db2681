// Stand-in das funções genéricas do integrador NFS-e (Funcoes.FunGenericas), que não estão aqui:
// os complementos do configurador vêm do appSettings do programa em execução, chave "<cnpj>.<chave>".
using System;
using System.Configuration;

namespace Funcoes
{
    public static class FunGenericas
    {
        public static string BuscaComplementosConfigurador(string cnpj, string chave)
        {
            //lê o arquivo de configuração: no Mono, o primeiro cliente SOAP troca o ConfigurationManager.AppSettings por um vazio
            KeyValueConfigurationElement complemento = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[cnpj + "." + chave];
            return complemento == null ? "" : complemento.Value;
        }

        public static bool CarregaParamNumeroNotaPrefeitura(string cnpj)
        {
            return BuscaComplementosConfigurador(cnpj, "NumeroNotaPrefeitura").Equals("sim");
        }

        //número da nota no integrador: ano corrente + número da prefeitura com 11 dígitos
        public static string retornaNumeroNfse(string numero)
        {
            return DateTime.Now.Year + numero.Trim().PadLeft(11, '0');
        }
    }
}
