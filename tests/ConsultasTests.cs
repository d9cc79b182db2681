using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using nfsecomum;
using plugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    static class Xml
    {
        /// <summary>
        /// Builds a new XmlSerializer for the requested type on each call and casts the result, so
        /// a root element that does not match the type throws here.
        /// </summary>
        public static T Le<T>(TextReader leitor)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }

        /// <summary>
        /// Resolves the name against the test assembly's base directory rather than the current
        /// directory, so the data files must be copied next to the built tests.
        /// </summary>
        public static T Arquivo<T>(string arquivo)
        {
            using (StreamReader leitor = File.OpenText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arquivo)))
                return Le<T>(leitor);
        }
    }

    public class ConsultasTests
    {
        /// <summary>
        /// Set by the type initializer, so every test of this class shares one listener and one
        /// port, while the instance fields below are new for each test because xUnit creates a
        /// fresh instance per test.
        /// </summary>
        static readonly string url = IniciaPrefeitura();
        readonly IPluginSolucao plugin = new plugin_zalrozo_rtc();
        /// <summary>
        /// Expected note numbers are this year followed by the prefeitura number padded to 11
        /// digits, the form FunGenericas.retornaNumeroNfse builds: note 15 in 2026 reads
        /// 202600000000015.
        /// </summary>
        readonly string ano = DateTime.Now.Year.ToString();

        static string IniciaPrefeitura()
        {
            // Binding to port 0 lets the system choose a free port, which is read back from
            // LocalEndpoint and released with Stop so that HttpListener can take it.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            string prefixo = "http://127.0.0.1:" + ((IPEndPoint)livre.LocalEndpoint).Port + "/";
            livre.Stop();
            // notas.xml is loaded only here, so changes to the file after the listener starts are
            // not seen.
            prefeitura.Prefeitura.Inicia(prefixo, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "notas.xml"));
            return prefixo;
        }

        string ConsultarNfseRps(string arquivo)
        {
            string resposta = "";
            plugin.BeltaroConsultarNfseRps(Xml.Arquivo<nfsetipos.BeltaroConsultarNfseRpsEnvio>(arquivo), url, null, ref resposta);
            return resposta;
        }

        string ConsultarLoteRps(string protocolo)
        {
            nfsetipos.BeltaroConsultarLoteRpsEnvio envio = Xml.Arquivo<nfsetipos.BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps.xml");
            // Null keeps the protocol read from ConsultarLoteRps.xml; any other value replaces it,
            // in the number.series.type form that the assertions below use.
            if (protocolo != null)
                envio.ConsultarLoteRpsEnvio.Protocolo = protocolo;
            string resposta = "";
            plugin.BeltaroConsultarLoteRps(envio, url, null, ref resposta);
            return resposta;
        }

        [Fact]
        public void Identidade()
        {
            string versao = "", producao = "", homologacao = "";
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);
            Assert.Equal("1", versao);
            Assert.Equal("http://nfse.cidade.uf.gov.br/webrun/webservices/NFEServices.jws?wsdl", producao);
            Assert.Equal("http://homologacao.nfse.cidade.uf.gov.br/webrun/webservices/NFEServices.jws?wsdl", homologacao);
        }

        [Fact]
        public void ConsultarNfseRpsPeloClienteSoap()
        {
            string resposta = ConsultarNfseRps("ConsultarNfseRps.xml");
            Assert.StartsWith("<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><CompNfse><Nfse><InfNfse><Numero>" + ano + "00000000015</Numero><CodigoVerificacao>A1B2C3D4E</CodigoVerificacao><DataEmissao>2026-11-05T00:00:00</DataEmissao>", resposta);
            Assert.Contains("<IdentificacaoRps><Numero>101</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>", resposta);
            Assert.Contains("<Competencia>2026-11-05T00:00:00</Competencia>", resposta);
        }

        [Fact]
        public void ConsultarNfseRpsPeloTransmiteComTimeout()
        {
            StringWriter log = new StringWriter();
            TextWriter erro = Console.Error;
            // The stub Log writes to Console.Error, so redirecting it collects the plug-in's log;
            // the finally puts the old writer back even when the call throws.
            Console.SetError(log);
            string resposta;
            try
            {
                resposta = ConsultarNfseRps("ConsultarNfseRpsTransmite.xml");
            }
            finally
            {
                Console.SetError(erro);
            }
            // The Transmite request is expected to log a SOAP envelope that carries the data in
            // CDATA, and to raise the client timeout from 100000 ms, the SoapHttpClientProtocol
            // default, to 120000 ms.
            Assert.Contains("<![CDATA[", log.ToString());
            Assert.Contains("Timeout alterado de 100000 para: 120000", log.ToString());
            Assert.Contains("<CompNfse><Nfse><InfNfse><Numero>" + ano + "00000000003</Numero><CodigoVerificacao>L9M8N7P6Q</CodigoVerificacao>", resposta);
            Assert.Contains("<IdentificacaoRps><Numero>7</Numero><Serie>1</Serie><Tipo>1</Tipo></IdentificacaoRps>", resposta);
        }

        [Fact]
        public void ConsultarNfseRpsInexistenteDevolveListaDeErros()
        {
            string resposta = ConsultarNfseRps("ConsultarNfseRpsInexistente.xml");
            Assert.Contains("<ListaMensagemRetorno><MensagemRetorno><Codigo>E10</Codigo><Mensagem>RPS não encontrado</Mensagem><Correcao>Verifique número, série e tipo do RPS</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>", resposta);
            Assert.DoesNotContain("CompNfse", resposta);
        }

        [Fact]
        public void ConsultarLoteRpsPeloProtocolo()
        {
            string resposta = ConsultarLoteRps(null);
            Assert.StartsWith("<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse><CompNfse><Nfse><InfNfse><Numero>" + ano + "00000000016</Numero>", resposta);
            Assert.EndsWith("</CompNfse></ListaNfse></ConsultarLoteRpsResposta>", resposta);

            //sem o tipo no protocolo, consulta o RPS tipo 1
            Assert.Contains("<Situacao>4</Situacao><ListaNfse><CompNfse><Nfse><InfNfse><Numero>" + ano + "00000000015</Numero>", ConsultarLoteRps("101.A"));

            resposta = ConsultarLoteRps("999.A.1");
            Assert.Contains("<ConsultarLoteRpsResposta", resposta);
            Assert.Contains("<Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E10</Codigo>", resposta);
        }

        [Fact]
        public void OperacoesNaoImplementadas()
        {
            string resposta = "";
            // Passes one attempt and a zero interval. Each answer must equal the
            // Rotinas.OperacaoNaoImplementada text exactly, and for the range query the expected
            // operation name is ConsultarNfseFaixa, not ConsultarNfse.
            plugin.BeltaroEnviarLoteRpsSincrono(Xml.Arquivo<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRpsSincrono.xml"), url, null, 1, 0, ref resposta);
            Assert.Equal(Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono"), resposta);
            plugin.BeltaroConsultarNfse(Xml.Arquivo<nfsetipos.BeltaroConsultarNfseEnvio>("ConsultarNfse.xml"), url, null, ref resposta);
            Assert.Equal(Rotinas.OperacaoNaoImplementada("ConsultarNfseFaixa"), resposta);
        }

        [Fact]
        public void MontaMensagemRetorno()
        {
            //L158 fica de fora; correção vazia recebe o texto padrão
            Assert.Equal("<ListaMensagemRetorno><Codigo>E160</Codigo><Mensagem>Inscrição municipal do prestador não confere</Mensagem><Correcao>Verificar mensagem de erro e realizar a correção</Correcao></ListaMensagemRetorno>",
                plugin.montaMensagemRetorno(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MensagemRetorno.xml")), ""));
            //mensagem vazia recebe a correção
            Assert.Equal("<ListaMensagemRetorno><Codigo>E45</Codigo><Mensagem>Corrija o CNPJ</Mensagem><Correcao>Corrija o CNPJ</Correcao></ListaMensagemRetorno>",
                plugin.montaMensagemRetorno("<Resposta><Resultado><Codigo>E45</Codigo><Mensagem/><Correcao>Corrija o CNPJ</Correcao></Resultado></Resposta>", ""));
            //só L158: nota não encontrada
            Assert.Equal("<ListaMensagemRetorno><Codigo>E</Codigo><Mensagem>Nota não encontrada na base de dados da prefeitura</Mensagem><Correcao>Realize nova consulta!</Correcao></ListaMensagemRetorno>",
                plugin.montaMensagemRetorno("<Resposta><MensagemRetorno><Codigo>L158</Codigo><Mensagem>Nenhuma nota</Mensagem></MensagemRetorno></Resposta>", ""));
            //resposta do próprio plug-in, com MensagemRetorno dentro da ListaMensagemRetorno
            Assert.Equal("<ListaMensagemRetorno><Codigo>E10</Codigo><Mensagem>RPS não encontrado</Mensagem><Correcao>Verifique número, série e tipo do RPS</Correcao></ListaMensagemRetorno>",
                plugin.montaMensagemRetorno(ConsultarNfseRps("ConsultarNfseRpsInexistente.xml"), ""));
        }
    }
}
