// Stand-in do web service NFEServices da prefeitura (Axis .jws, SOAP rpc/encoded, namespace http://DefaultNamespace),
// que não pode ser acessado aqui. Atende só ConsultarNfsePorRps, a operação que o plug-in chama, procurando a nota
// no arquivo de notas emitidas (lista de CompNfse no layout ABRASF).
// Uso: mono prefeitura.exe <prefixo da url, ex. http://127.0.0.1:8089/> <notas.xml>
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace prefeitura
{
    public class Prefeitura
    {
        public static void Main(string[] args)
        {
            Inicia(args[0], args[1]);
            Console.WriteLine("NFEServices (stand-in) atendendo em " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Inicia(string prefixo, string arquivoNotas)
        {
            XmlDocument notas = new XmlDocument();
            notas.Load(arquivoNotas);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefixo);
            listener.Start();
            Thread atendimento = new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext contexto = listener.GetContext();
                    string envelope = new StreamReader(contexto.Request.InputStream).ReadToEnd();
                    string resposta;
                    try
                    {
                        resposta = ConsultarNfsePorRps(envelope, notas);
                    }
                    catch (Exception ex)
                    {
                        //pedido que não é um ConsultarNfsePorRps (ex. GET do navegador): responde erro sem derrubar o serviço
                        contexto.Response.StatusCode = 500;
                        // Any failure is answered with status 500 and the bare exception text as
                        // the body, whereas an Axis service answers errors with a SOAP Fault
                        // envelope.
                        resposta = ex.Message;
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(resposta);
                    contexto.Response.ContentType = "text/xml; charset=utf-8";
                    contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    contexto.Response.Close();
                }
            });
            atendimento.IsBackground = true;
            atendimento.Start();
        }

        //Nfsedadosmsg chega em CDATA (envelope montado à mão) ou como texto escapado (cliente rpc/encoded)
        private static string ConsultarNfsePorRps(string envelope, XmlDocument notas)
        {
            XmlDocument soap = new XmlDocument();
            soap.LoadXml(envelope);
            XmlDocument envio = new XmlDocument();
            envio.LoadXml(soap.GetElementsByTagName("Nfsedadosmsg")[0].InnerText.Trim());
            XmlElement rps = (XmlElement)envio.GetElementsByTagName("IdentificacaoRps", "*")[0];
            XmlElement prestador = (XmlElement)envio.GetElementsByTagName("Prestador", "*")[0];

            string corpo = "<ListaMensagemRetorno><Erro><Codigo>E10</Codigo><Mensagem>RPS não encontrado</Mensagem><Correcao>Verifique número, série e tipo do RPS</Correcao></Erro></ListaMensagemRetorno>";
            foreach (XmlElement nota in notas.GetElementsByTagName("CompNfse", "*"))
            {
                XmlElement notaRps = (XmlElement)nota.GetElementsByTagName("IdentificacaoRps", "*")[0];
                XmlElement notaPrestador = (XmlElement)nota.GetElementsByTagName("Prestador", "*")[0];
                if (Texto(notaPrestador, "CpfCnpj") == Texto(prestador, "CpfCnpj") && Texto(notaRps, "Numero") == Texto(rps, "Numero")
                    && Texto(notaRps, "Serie") == Texto(rps, "Serie") && Texto(notaRps, "Tipo") == Texto(rps, "Tipo"))
                {
                    corpo = nota.OuterXml;
                }
            }
            string resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + corpo + "</ConsultarNfseRpsResposta>";
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<soapenv:Body><ns1:ConsultarNfsePorRpsResponse soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:ns1=\"http://DefaultNamespace\">" +
                "<ConsultarNfsePorRpsReturn xsi:type=\"xsd:string\">" + SecurityElement.Escape(resposta) + "</ConsultarNfsePorRpsReturn>" +
                "</ns1:ConsultarNfsePorRpsResponse></soapenv:Body></soapenv:Envelope>";
        }

        private static string Texto(XmlElement elemento, string nome)
        {
            return elemento.GetElementsByTagName(nome, "*")[0].InnerText;
        }
    }
}
