// Stand-in das bibliotecas do integrador NFS-e (nfsecomum), que não estão aqui:
// só o que o plug-in usa (Log, Rotinas e a interface IPluginSolucao pela qual o integrador o carrega).
using System;
using System.Security.Cryptography.X509Certificates;

namespace nfsecomum
{
    public interface IPluginSolucao
    {
        void Versao(ref string versao);
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        string montaMensagemRetorno(string resposta, string erroID);
    }

    public static class Log
    {
        public static void WriteLine(string linha)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + linha);
        }
    }

    public static class Rotinas
    {
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<ListaMensagemRetorno xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><MensagemRetorno><Codigo>E999</Codigo><Mensagem>Operação " + operacao + " não implementada pela prefeitura</Mensagem><Correcao>Utilize outra operação disponível para o município</Correcao></MensagemRetorno></ListaMensagemRetorno>";
        }
    }
}
