// Início: faz a parte do integrador. Carrega o plug-in como IPluginSolucao, mostra versão e URLs e,
// com argumentos, lê o pedido do integrador de um arquivo XML e chama a operação do plug-in.
//   exemplo.exe <EnviarLoteRpsSincrono|ConsultarLoteRps|ConsultarNfseRps|ConsultarNfse> <envio.xml> <url>
//   exemplo.exe MensagemRetorno <resposta.xml>
using System;
using System.IO;
using System.Xml.Serialization;
using nfsecomum;
using plugins;

namespace exemplo
{
    class Program
    {
        static void Main(string[] args)
        {
            // The concrete plug-in class is created here but used only through IPluginSolucao, so
            // the example calls exactly what an integrator would call.
            IPluginSolucao plugin = new plugin_zalrozo_rtc();
            // Each string starts empty because the plug-in fills it through a ref parameter, and
            // resposta stays empty when no case below runs.
            string versao = "", producao = "", homologacao = "", resposta = "";
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);
            Console.WriteLine("Versao: " + versao + "\nProducao: " + producao + "\nHomologacao: " + homologacao);
            // Without arguments the program only prints the version and the two URLs.
            if (args.Length == 0)
                return;
            // Every operation case reads args[1] as an XML file, and each case other than
            // MensagemRetorno also reads args[2] as the URL. An unknown name matches no case and
            // prints an empty line.
            switch (args[0])
            {
                case "EnviarLoteRpsSincrono":
                    plugin.BeltaroEnviarLoteRpsSincrono(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(args[1]), args[2], null, 1, 0, ref resposta);
                    break;
                case "ConsultarLoteRps":
                    plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "ConsultarNfseRps":
                    plugin.BeltaroConsultarNfseRps(Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "ConsultarNfse":
                    plugin.BeltaroConsultarNfse(Le<nfsetipos.BeltaroConsultarNfseEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "MensagemRetorno":
                    // MensagemRetorno passes the file to montaMensagemRetorno as raw text rather
                    // than deserialized, together with an empty second argument, and prints what
                    // it returns.
                    resposta = plugin.montaMensagemRetorno(File.ReadAllText(args[1]), "");
                    break;
            }
            Console.WriteLine(resposta);
        }

        /// <summary>
        /// Reads a whole file and deserializes it as T with XmlSerializer. The reader is disposed
        /// before the value is returned, and Deserialize throws if the root element does not match
        /// what T maps to.
        /// </summary>
        static T Le<T>(string arquivo)
        {
            using (StreamReader leitor = new StreamReader(arquivo))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
            }
        }
    }
}
