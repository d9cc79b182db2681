/*
 * Adapts the common NFS-e request and response objects to this municipal service's schema and
 * back, through the IPluginSolucao entry points. The lot query is served by turning the lot
 * protocol into an RPS query, running BeltaroConsultarNfseRps, and then rewriting the reply text.
 * BeltaroConsultarNfseRps serializes the converted request and sends it either as a hand-built
 * SOAP envelope through Transmite or through the generated proxy. It then patches the returned XML
 * and rebuilds a reduced CompNfse or a message list. The Converte* methods copy object graphs
 * field by field between the two type families. Transmite changes process-wide ServicePointManager
 * settings on every call.
 */
#region Using
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services;
using System.Xml.Serialization;
using System.Xml;
using System.Net.Security;
using nfsecomum;
using nfse_zalrozo_rtc;
using proxy_zalrozo_rtc;
#endregion
namespace plugins
{
	/// <summary>
	/// Holds one piece of instance state, protocolo, which is written while converting a
	/// lot-submission response. Reusing an instance therefore keeps the last protocol seen. Every
	/// other member works only on its arguments.
	/// </summary>
	public class plugin_zalrozo_rtc : IPluginSolucao
	{
        #region Constantes

        /// <summary>
        /// Handed to callers by Versao. VERSAO below is only appended to log lines, so changing it
        /// does not affect the protocol.
        /// </summary>
        private const string VERSAONOVA = "1";
        private const string VERSAO = "v1 24/02/2026";
        /// <summary>
        /// Header carrying data version 3.02. Transmite sends it only when the operation name is
        /// exactly "GerarNfse".
        /// </summary>
        private const string CABECALHO  = "<cabecalho versao=\"3.02\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"> <versaoDados>3.02</versaoDados> </cabecalho>";
		/// <summary>
		/// Header carrying data version 2.02. It is the default header in Transmite, and the proxy
		/// path passes it directly to ConsultarNfsePorRps.
		/// </summary>
		private const string CABECALHO2 = "<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"> <versaoDados>2.02</versaoDados> </cabecalho>";
		#endregion Constantes

        #region IPluginSolução
        /// <summary>
        /// Reports the plugin version through the ref argument and ignores the value passed in.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Returns fixed WSDL endpoints. Both use plain http, so on the proxy path the "https" test
        /// fails and no client certificate is attached. That holds unless the caller supplies a
        /// different url to the query methods.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "http://nfse.cidade.uf.gov.br/webrun/webservices/NFEServices.jws?wsdl";
            homologacao = "http://homologacao.nfse.cidade.uf.gov.br/webrun/webservices/NFEServices.jws?wsdl";
        }

        /// <summary>
        /// Set by the private ConverteEnviarLoteRpsResposta overload whenever the service reply
        /// contains a Protocolo item. The value is kept as the raw string from the reply.
        /// </summary>
        private string protocolo;

        /// <summary>
        /// Static slot for a certificate validation delegate. Transmite installs its own inline
        /// lambda on ServicePointManager instead of this field.
        /// </summary>
        private static RemoteCertificateValidationCallback validationCallback;
        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None, after logging the
        /// certificate's subject name. Any chain, name or availability error yields false and
        /// aborts the TLS handshake.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            nfsecomum.Log.WriteLine("Validando certificado: " + certificate.GetName());
            // Validate Remote Server certificate
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Sends nothing. It logs the call and answers with the common not-implemented reply for
        /// "EnviarLoteRpsSincrono". The envelope, url, certificate, retry count and interval are
        /// all ignored.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono
            (
                nfsetipos.BeltaroEnviarLoteRpsEnvio envio,
                string url,
                X509Certificate2 certificado,
                int tentativas,
                int intervalo,
                ref string resposta
            )
        {
            Log.WriteLine("plugin_zalrozo_rtc BeltaroEnviarLoteRpsSincrono " + plugin_zalrozo_rtc.VERSAO);
            resposta = Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
        }

        /// <summary>
        /// Runs the lot query as an RPS query. The lot protocol must have the form numero.serie or
        /// numero.serie.tipo. For example, "123.A.1" gives Numero "123", Serie "A", Tipo 1, and
        /// "123.A" also gives Tipo 1 by default. A protocol without a dot has no second part, so
        /// protocolo[1] throws IndexOutOfRangeException. A non-numeric third part makes sbyte.Parse
        /// throw.
        /// </summary>
        public void BeltaroConsultarLoteRps
           (
                nfsetipos.BeltaroConsultarLoteRpsEnvio envio,
                string url,
                X509Certificate2 certificado,
                ref string resposta
            )
        {
            Log.WriteLine("plugin_zalrozo_rtc BeltaroConsultarLoteRps " + plugin_zalrozo_rtc.VERSAO);
            nfsetipos.BeltaroConsultarNfseRpsEnvio envioConvertido = new nfsetipos.BeltaroConsultarNfseRpsEnvio();
            //Convertendo objeto envio
            envioConvertido.Ambiente = envio.Ambiente;
            envioConvertido.ConsultarNfseRpsEnvio = new nfsetipos.ConsultarNfseRpsEnvio();
            envioConvertido.ConsultarNfseRpsEnvio.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
            // The local array hides the protocolo field of the same name. The parts are used
            // untrimmed, so spaces around the dots end up in Numero and Serie.
            string[] protocolo = envio.ConsultarLoteRpsEnvio.Protocolo.Split('.');
            envioConvertido.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = protocolo[0];
            envioConvertido.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie = protocolo[1];
            if (protocolo.Length > 2)
            {
                envioConvertido.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo = sbyte.Parse(protocolo[2]);
            }
            else
            {
                envioConvertido.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo = 1;
            }


            // Only the prestador's document, its element kind (CPF or CNPJ) and the municipal
            // registration are carried over. BeltaroConsultarNfseRps needs the document both for
            // its configurator lookups and for the request.
            envioConvertido.ConsultarNfseRpsEnvio.Prestador = new nfsetipos.tcIdentificacaoPrestador();
            envioConvertido.ConsultarNfseRpsEnvio.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
            envioConvertido.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            envioConvertido.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName;
            envioConvertido.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal = envio.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;

            envioConvertido.Credenciais = new nfsetipos.tcCredenciais();
            envioConvertido.Credenciais.Usuario = envio.Credenciais.Usuario;
            envioConvertido.Credenciais.Senha = envio.Credenciais.Senha;
            // Fills resposta with the RPS-query reply. If that reply holds neither a CompNfse nor
            // an Erro element and nothing throws, resposta keeps the value the caller passed in.
            // The text rewriting below then works on that value.
            BeltaroConsultarNfseRps
                (
                    envioConvertido,
                    url,
                    certificado,
                    ref resposta
                );
            //Convertendo a mensagem de retorno
            resposta = resposta.Replace("ConsultarNfseRpsResposta", "ConsultarLoteRpsResposta");
            
            // After the root element is renamed, a CodigoVerificacao anywhere in the text is taken
            // to mean a note was returned. In that case Situacao 4 is inserted and every CompNfse
            // is wrapped in its own ListaNfse. Otherwise Situacao 3 is inserted before the message
            // list. If the reply has no unprefixed ListaMensagemRetorno start tag, no Situacao is
            // added.
            if (resposta.Contains("CodigoVerificacao"))
            {
                resposta = resposta.Replace("<CompNfse>", "<Situacao>4</Situacao><ListaNfse><CompNfse>");
                resposta = resposta.Replace("</CompNfse>", "</CompNfse></ListaNfse>");
            }
            else
            {
                resposta = resposta.Replace("<ListaMensagemRetorno>", "<Situacao>3</Situacao><ListaMensagemRetorno>");
            }
        }

        /// <summary>
        /// Queries one NFS-e by its RPS identification. The steps are: read the "usaSOAP"
        /// complement, convert and serialize the request, and transmit it by SOAP or through the
        /// proxy. It then appends a time to the dates and builds either a CompNfse reply through
        /// MontaCompNfse or an Erro-based message list. Exceptions raised before the try block,
        /// such as transport failures or unparsable replies, propagate to the caller.
        /// </summary>
        public void BeltaroConsultarNfseRps
           (
               nfsetipos.BeltaroConsultarNfseRpsEnvio envio,
               string url,
               X509Certificate2 certificado,
               ref string resposta
            )
        {
            nfsecomum.Log.WriteLine("plugin_zalrozo_rtc BeltaroConsultarNfseRps " + plugin_zalrozo_rtc.VERSAO);
            // The complement is looked up by the prestador's CPF/CNPJ. Only the exact,
            // case-sensitive value "sim" selects the hand-built SOAP path; anything else uses the
            // generated proxy.
            String usaSOAP = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, "usaSOAP");
            ConsultarNfseRpsEnvio envioConvertido = ConverteConsultarNfseRpsEnvio(envio);
            // 512000 is only the initial capacity. Length afterwards is the number of bytes the
            // serializer actually wrote, so the buffer below matches the serialized size.
            Stream s = new MemoryStream(512000);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ConsultarNfseRpsEnvio));
            xmlSerializer.Serialize(s, envioConvertido);
            s.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[s.Length];
            s.Read(buffer, 0, (int)s.Length);
            String xmlEnvio = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xmlEnvio);

            // Parsing the serialized request makes malformed output throw XmlException before
            // anything is sent. The document itself is replaced at the next parse.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlEnvio);

            String result = "";
            if (usaSOAP.Equals("sim"))
            {
                // Removes an ISO-8859-1 XML declaration if the text has one, because the request
                // is embedded inside the SOAP body as CDATA.
                xmlEnvio = xmlEnvio.Replace("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>", "");
                // The operation name is not "GerarNfse", so Transmite sends the 2.02 header in
                // CABECALHO2.
                result = Transmite(url, certificado, "ConsultarNfsePorRps", xmlEnvio, envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item);
                Log.WriteLine("RESPOSTA\r\n" + result);
                // The service returns the payload as escaped text inside the SOAP envelope, and
                // unescaping &lt;, &gt; and &quot; turns it back into markup. The lowercase
                // iso-8859-1 declaration is then removed. A declaration that is not at the very
                // start of the text is not well-formed XML and would make LoadXml fail.
                result = result.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"");
                result = result.Replace("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>", "");
                Log.WriteLine("RESPOSTA TRATADA\r\n" + result);
            }
            else
            {
                // The generated proxy client is pointed at the caller's url. The client
                // certificate is added only when the url begins with lowercase "https", because
                // StartsWith here is case-sensitive, unlike the lowercase test in Transmite.
                NFEServicesService req = new NFEServicesService();
                req.Url = url;
                if (url.StartsWith("https"))
                {
                    req.ClientCertificates.Add(certificado);
                }
                result = req.ConsultarNfsePorRps(CABECALHO2, xmlEnvio);
            }
            // This parse sits outside the try block, so a reply that is not well-formed XML throws
            // to the caller instead of becoming a message list.
            doc = new XmlDocument();
            doc.LoadXml(result);

            // The "*" namespace argument matches elements by local name in any namespace. The
            // first DataEmissao and the first Competencia in document order are taken.
            XmlNodeList dataRps = doc.GetElementsByTagName("DataEmissao", "*");
            XmlNodeList competencia = doc.GetElementsByTagName("Competencia", "*");
            // Applies only when both elements exist, and each literal element text gets a time
            // appended. For example, <DataEmissao>X</DataEmissao> becomes
            // <DataEmissao>XT00:00:00</DataEmissao>. String.Replace rewrites every occurrence
            // carrying the same value, but elements written with a prefix or attributes do not
            // match the literal text.
            if ((dataRps.Count > 0) && (competencia.Count > 0))
                result = result.Replace("<DataEmissao>" + dataRps[0].InnerText + "</DataEmissao>", "<DataEmissao>" + dataRps[0].InnerText + "T00:00:00</DataEmissao>").Replace("<Competencia>" + competencia[0].InnerText + "</Competencia>", "<Competencia>" + competencia[0].InnerText + "T00:00:00</Competencia>");

            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + result);
            // Reparses after the text replacement, so the node lists below see the patched dates.
            // An unparsable result throws here, outside the try block.
            doc = new XmlDocument();
            doc.LoadXml(result);

            XmlNodeList conteudoCompNfse = null;
            XmlNodeList listaErros = null;

            try
            {
                doc.LoadXml(result);
                // A CompNfse element takes priority over any Erro elements found in the same
                // reply.
                conteudoCompNfse = doc.GetElementsByTagName("CompNfse", "*");
                listaErros = doc.GetElementsByTagName("Erro", "*");
                //convertendo a resposta
                if (conteudoCompNfse != null && conteudoCompNfse.Count > 0)
                {
                    // MontaCompNfse reads the patched text, so the dates it copies already carry
                    // the appended time part.
                    string respPref = MontaCompNfse(result, envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item);
                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + respPref + "</ConsultarNfseRpsResposta>";
                }
                else if (listaErros != null && listaErros.Count > 0)
                {
                    // Each Erro node's first three child nodes become Codigo, Mensagem and
                    // Correcao, with defaults for blanks. The out parameter reuses the result
                    // variable, so the raw reply text is no longer available after this call.
                    ConverteListaMensagemRetorno(listaErros, out result);
                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + result + "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                }          
            }
            catch (Exception ex)
            {
                nfsecomum.Log.WriteLine("Nota com erro 2: catch: " + ex.ToString());
                // Anything thrown while extracting the reply, including a missing child node
                // inside MontaCompNfse, becomes a single message. That message has Codigo "E" and
                // the exception message in Correcao, and the full exception is written to the log.
                resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E</Codigo><Mensagem>Verficiar Log do integrador para identificar erro</Mensagem><Correcao>" + ex.Message + "</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
            }
        }

        /// <summary>
        /// Performs no range query. It answers with the not-implemented reply under the name
        /// "ConsultarNfseFaixa", so ConverteConsultarNfseEnvio and ConverteConsultarNfseResposta
        /// are not reached from here.
        /// </summary>
        public void BeltaroConsultarNfse
           (
                nfsetipos.BeltaroConsultarNfseEnvio envio,
                string url,
                X509Certificate2 certificado,
                ref string resposta
            )
        {
            Log.WriteLine("plugin_zalrozo_rtc BeltaroConsultarNfse " + plugin_zalrozo_rtc.VERSAO);
            resposta = Rotinas.OperacaoNaoImplementada("ConsultarNfseFaixa");
        }

        /// <summary>
        /// Converts a raw cancellation reply into the common CancelarNfseResposta text. If a
        /// CancelarNfseResult element exists, its inner text is taken as escaped XML and reloaded,
        /// which replaces the outer document. All lookups then run on that inner document.
        /// </summary>
        private string TrataRespostaCancelarNfse(string resp, string cnpj)
        {
            try
            {
                XmlDocument docResp = new XmlDocument();
                docResp.LoadXml(resp);

                // Only the first CancelarNfseResult is unwrapped. When the reply has none, the
                // outer document is used as it is.
                XmlNodeList listaRetorno = docResp.GetElementsByTagName("CancelarNfseResult", "*");
                if (listaRetorno != null && listaRetorno.Count > 0)
                {
                    docResp.LoadXml(listaRetorno[0].InnerText);
                }

                XmlNodeList iM = docResp.GetElementsByTagName("InscricaoMunicipal", "*");
                XmlNodeList dataHora = docResp.GetElementsByTagName("DataHora", "*");
                XmlNodeList numeroNfse = docResp.GetElementsByTagName("Numero", "*");
                XmlNodeList codCancelamento = docResp.GetElementsByTagName("CodigoCancelamento", "*");
                XmlNodeList codMunicipio = docResp.GetElementsByTagName("CodigoMunicipio", "*");
                XmlNodeList resultado = docResp.GetElementsByTagName("Sucesso", "*");
                XmlNodeList listaMsgResposta = docResp.GetElementsByTagName("ListaMensagemRetorno", "*");

                //SE HOUVER LISTA DE MENSAGEM, RESPONDE E ENCERRA O MÉTODO
                if (listaMsgResposta != null && listaMsgResposta.Count > 0)
                {
                    return "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + listaMsgResposta[0].InnerXml + "</ListaMensagemRetorno></CancelarNfseResposta>";
                }

                //SE NÃO FOR FEITO O RETORNO ACIMA, MONTA XML PARA CANCELAMENTO COM SUCESSO
                return "<?xml version=\"1.0\" ?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + numeroNfse[0].InnerText + "</Numero><CpfCnpj><Cnpj>" + cnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>" + iM[0].InnerText + "</InscricaoMunicipal><CodigoMunicipio>" + codMunicipio[0].InnerText + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>" + codCancelamento[0].InnerText + "</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" + dataHora[0].InnerText + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
            }
            catch (Exception ex)
            {
                nfsecomum.Log.WriteLine("ERRO TrataRespostaCancelarNfse(): " + ex.Message);
                // The exception text goes into Mensagem under code E99, so callers see an error
                // list instead of an exception.
                return "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + ex.Message + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }
        }

        /// <summary>
        /// Flattens service messages into a string of ListaMensagemRetorno elements. Nodes are
        /// searched in order: Resultado first, then MensagemRetorno, then ListaMensagemRetorno, and
        /// the first tag name that matches anything wins. Each node's first, second and third child
        /// nodes are read by position as code, message and correction.
        /// </summary>
        public string montaMensagemRetorno
            (
                string resposta,
                string erroID
            )
        {
            //Encontra o Código da Mensagem
            XmlDocument doc_LMR = new XmlDocument();
            doc_LMR.LoadXml(resposta);
            XmlNodeList listaMensagens = doc_LMR.GetElementsByTagName("Resultado", "*");
            if (listaMensagens == null || listaMensagens.Count == 0)
                listaMensagens = doc_LMR.GetElementsByTagName("MensagemRetorno", "*");
            if (listaMensagens == null || listaMensagens.Count == 0)
                listaMensagens = doc_LMR.GetElementsByTagName("ListaMensagemRetorno", "*");
            String cod = "";
            String msg = "";
            String correcao = "";
            String respostaConvertida = "";

            // If no tag matched, the list is empty, the loop does nothing, and the fixed "not
            // found" reply below is returned.
            foreach (XmlNode node in listaMensagens)
            {
                cod = (node.ChildNodes.Item(0) != null) ? node.ChildNodes.Item(0).InnerText : "";
                msg = (node.ChildNodes.Item(1) != null) ? node.ChildNodes.Item(1).InnerText : "";
                correcao = (node.ChildNodes.Item(2) != null) ? node.ChildNodes.Item(2).InnerText : "";
                // The correction default is applied first, so an empty message inherits it. For
                // example, children ("E10", "", "") produce Codigo E10, and both Mensagem and
                // Correcao read "Verificar mensagem de erro e realizar a correção".
                if (correcao.Equals(""))
                    correcao = "Verificar mensagem de erro e realizar a correção";
                if (msg.Equals(""))
                    msg = correcao;
                // Messages with code L158 are dropped. When every message is dropped, the fixed
                // "not found" reply is returned.
                if (!cod.Equals("L158"))
                {
                    // Each message becomes its own ListaMensagemRetorno element, with Codigo,
                    // Mensagem and Correcao placed directly inside it.
                    respostaConvertida += "<ListaMensagemRetorno><Codigo>" + cod + "</Codigo><Mensagem>" + msg + "</Mensagem><Correcao>" + correcao + "</Correcao></ListaMensagemRetorno>";
                }
            }
            if (respostaConvertida.Equals(""))
            {
                respostaConvertida = "<ListaMensagemRetorno><Codigo>E</Codigo><Mensagem>Nota não encontrada na base de dados da prefeitura</Mensagem><Correcao>Realize nova consulta!</Correcao></ListaMensagemRetorno>";
            }
            return respostaConvertida;
        }

        #endregion IPluginSolução

        #region Conversão Layout 1

        /// <summary>
        /// Despite its name, this builds the service's lot-submission request (EnviarLoteRpsEnvio)
        /// from the common one, with one declaration per RPS. Ids get the prefixes "Lote_", "RPS_"
        /// and "Declaracao_", and the lot version is fixed at "2.01".
        /// </summary>
        public EnviarLoteRpsEnvio ConverteEnviarLoteRpsResposta(nfsetipos.BeltaroEnviarLoteRpsEnvio orig)
        {
            //inicializa o destino
            EnviarLoteRpsEnvio dest = new EnviarLoteRpsEnvio();
            dest.LoteRps = new tcLoteRps();
            dest.LoteRps.Id = "Lote_" + orig.EnviarLoteRpsEnvio.LoteRps.Id;
            dest.LoteRps.versao = "2.01";
            dest.LoteRps.NumeroLote = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            dest.LoteRps.CpfCnpj = new tcCpfCnpj();
            dest.LoteRps.CpfCnpj.ItemElementName = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
            dest.LoteRps.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            dest.LoteRps.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            dest.LoteRps.QuantidadeRps = orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps;
            // The array is sized by QuantidadeRps, while the source ListaRps is indexed with the
            // same i. QuantidadeRps must therefore not exceed the number of source RPS, or
            // indexing throws. A quantity of 0 yields an empty list.
            dest.LoteRps.ListaRps = new tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];
            // Each iteration rebuilds one declaration from scratch. The d* variables point into
            // the destination graph and the i* variables into the source graph, so assignments
            // through them fill dest directly.
            for (int  i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
            dest.LoteRps.ListaRps[i] = new tcDeclaracaoPrestacaoServico();
            dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();
            tcInfDeclaracaoPrestacaoServico dInfDeclaracao = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
            nfsetipos.tcInfDeclaracaoPrestacaoServico iInfDeclaracao = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
            dInfDeclaracao.Rps = new tcInfRps();
            tcInfRps dInfRps = dInfDeclaracao.Rps;
            nfsetipos.tcInfRps iInfRps = iInfDeclaracao.Rps;
            dInfDeclaracao.Competencia = iInfDeclaracao.Competencia;
            dInfDeclaracao.Servico = new tcDadosServico();
            tcDadosServico dDadosServico = dInfDeclaracao.Servico;
            nfsetipos.tcDadosServico iDadosServico = iInfDeclaracao.Servico;
            dInfRps.Id = "RPS_" + iInfRps.Id;
            dInfRps.IdentificacaoRps = new tcIdentificacaoRps();
            dInfRps.IdentificacaoRps.Numero = iInfRps.IdentificacaoRps.Numero;
            dInfRps.IdentificacaoRps.Serie = iInfRps.IdentificacaoRps.Serie;
            dInfRps.IdentificacaoRps.Tipo = iInfRps.IdentificacaoRps.Tipo;
            dInfRps.DataEmissao = iInfRps.DataEmissao;
            dInfRps.Status = iInfRps.Status;
            dInfRps.RpsSubstituido = null;
            dInfDeclaracao.RegimeEspecialTributacaoSpecified = iInfDeclaracao.RegimeEspecialTributacaoSpecified;
            dInfDeclaracao.RegimeEspecialTributacao = iInfDeclaracao.RegimeEspecialTributacao;
            dInfDeclaracao.OptanteSimplesNacional = iInfDeclaracao.OptanteSimplesNacional;
            dInfDeclaracao.IncentivoFiscal = iInfDeclaracao.IncentivoFiscal;
            dInfDeclaracao.Id = "Declaracao_" + iInfRps.IdentificacaoRps.Numero;
            dDadosServico.Valores = new tcValoresDeclaracaoServico();
            tcValoresDeclaracaoServico dValores = dDadosServico.Valores;
            nfsetipos.tcValoresDeclaracaoServico iValores = iDadosServico.Valores;
            dValores.ValorServicos = iValores.ValorServicos;
            dValores.ValorDeducoes = iValores.ValorDeducoes;
            dValores.ValorDeducoesSpecified = iValores.ValorDeducoesSpecified;
            dValores.ValorPis = iValores.ValorPis;
            dValores.ValorPisSpecified = iValores.ValorPisSpecified;
            dValores.ValorCofins = iValores.ValorCofins;
            dValores.ValorCofinsSpecified = iValores.ValorCofinsSpecified;
            dValores.ValorInss = iValores.ValorInss;
            dValores.ValorInssSpecified = iValores.ValorInssSpecified;
            dValores.ValorIr = iValores.ValorIr;
            dValores.ValorIrSpecified = iValores.ValorIrSpecified;
            dValores.ValorCsll = iValores.ValorCsll;
            dValores.ValorCsllSpecified = iValores.ValorCsllSpecified;
            dValores.OutrasRetencoes = iValores.OutrasRetencoes;
            dValores.OutrasRetencoesSpecified = iValores.OutrasRetencoesSpecified;
            // ISS value and rate are sent as 0 while their Specified flags are copied from the
            // source. When the source marks them specified, zero is what gets serialized.
            dValores.ValorIss = 0;
            dValores.ValorIssSpecified = iValores.ValorIssSpecified;
            dValores.Aliquota = 0;
            dValores.AliquotaSpecified = iValores.AliquotaSpecified;
            nfsecomum.Log.WriteLine("Incondicionado: " + iValores.DescontoIncondicionado.ToString());
            // Zero detection compares the value's text form against "0", "0.00" and "0,00", which
            // covers both decimal separators of the current culture. A zero discount is left out
            // entirely; any other value copies both the amount and the source's Specified flag.
            if (String.IsNullOrEmpty(iValores.DescontoIncondicionado.ToString()) || iValores.DescontoIncondicionado.ToString() == "0" || iValores.DescontoIncondicionado.ToString() == "0.00" || iValores.DescontoIncondicionado.ToString() == "0,00")
            {
                dValores.DescontoIncondicionadoSpecified = false;
            }
            else
            {
                dValores.DescontoIncondicionadoSpecified = iValores.DescontoIncondicionadoSpecified;
                dValores.DescontoIncondicionado = iValores.DescontoIncondicionado;
            }
            nfsecomum.Log.WriteLine("Condicionado: " + iValores.DescontoCondicionado.ToString());
            if (String.IsNullOrEmpty(iValores.DescontoCondicionado.ToString()) || iValores.DescontoCondicionado.ToString() == "0" || iValores.DescontoCondicionado.ToString() == "0.00" || iValores.DescontoCondicionado.ToString() == "0,00")
            {
                dValores.DescontoCondicionadoSpecified = false;
            }
            else
            {
                dValores.DescontoCondicionadoSpecified = iValores.DescontoCondicionadoSpecified;
                dValores.DescontoCondicionado = iValores.DescontoCondicionado;
            }
            // The RTC tax fields come from the service data and from the IBSCBS block. IBSCBS,
            // valores, trib and gIBSCBS must all be non-null, or this line throws
            // NullReferenceException.
            dDadosServico.cNBS = iDadosServico.CodigoNbs;
            dDadosServico.CST = iDadosServico.CST;
            dDadosServico.cClassTrib = iInfDeclaracao.IBSCBS.valores.trib.gIBSCBS.cClassTrib;
            dDadosServico.cIndOp = iInfDeclaracao.IBSCBS.cIndOp;
            dDadosServico.IssRetido = iDadosServico.IssRetido;
            dDadosServico.ResponsavelRetencaoSpecified = iDadosServico.ResponsavelRetencaoSpecified;
            dDadosServico.ResponsavelRetencao = iDadosServico.ResponsavelRetencao;
            dDadosServico.ItemListaServico = iDadosServico.ItemListaServico;
            dDadosServico.CodigoCnaeSpecified = iDadosServico.CodigoCnaeSpecified;
            dDadosServico.CodigoCnae = iDadosServico.CodigoCnae;
            dDadosServico.CodigoTributacaoMunicipio = iDadosServico.CodigoTributacaoMunicipio;
            dDadosServico.Discriminacao = iDadosServico.Discriminacao;
            dDadosServico.CodigoMunicipio = iDadosServico.CodigoMunicipio;
            dDadosServico.CodigoPais = iDadosServico.CodigoPais;
            dDadosServico.ExigibilidadeISS = iDadosServico.ExigibilidadeISS;
            dDadosServico.MunicipioIncidenciaSpecified = false;
            // For ExigibilidadeISS 1, 6 or 7, the service municipality code is also sent as
            // MunicipioIncidencia. For any other value the element is omitted.
            if (iDadosServico.ExigibilidadeISS == 1 || iDadosServico.ExigibilidadeISS == 6 || iDadosServico.ExigibilidadeISS == 7)
            {
                dDadosServico.MunicipioIncidenciaSpecified = true;
                dDadosServico.MunicipioIncidencia = iDadosServico.CodigoMunicipio;
            }
            dDadosServico.NumeroProcesso = iDadosServico.NumeroProcesso;
            dInfDeclaracao.Prestador = new tcIdentificacaoPrestador();
            dInfDeclaracao.Prestador.CpfCnpj = new tcCpfCnpj();
            dInfDeclaracao.Prestador.CpfCnpj.ItemElementName = iInfDeclaracao.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
            // The element kind is taken from the declaration's own prestador, but the document
            // number and municipal registration come from the lot header.
            dInfDeclaracao.Prestador.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            dInfDeclaracao.Prestador.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            dInfDeclaracao.Tomador = new tcDadosTomador();
            tcDadosTomador dTomador = dInfDeclaracao.Tomador;
            nfsetipos.tcDadosTomador iTomador = iInfDeclaracao.Tomador;
            // Tomador identification is optional and the document is optional inside it.
            // RazaoSocial is copied in every case.
            if (iTomador.IdentificacaoTomador != null)
            {
                dTomador.IdentificacaoTomador = new tcIdentificacaoTomador();
                if (iTomador.IdentificacaoTomador.CpfCnpj != null)
                {
                    dTomador.IdentificacaoTomador.CpfCnpj = new tcCpfCnpj();
                    dTomador.IdentificacaoTomador.CpfCnpj.ItemElementName = iTomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
                    dTomador.IdentificacaoTomador.CpfCnpj.Item = iTomador.IdentificacaoTomador.CpfCnpj.Item;
                }
                dTomador.IdentificacaoTomador.InscricaoMunicipal = iTomador.IdentificacaoTomador.InscricaoMunicipal;
            }
            dTomador.RazaoSocial = iTomador.RazaoSocial;
            // For ExigibilidadeISS 4, a non-null country code from ComplementoServicos[i]
            // overrides the one copied earlier. This needs ComplementoServicos to have an entry
            // for every such RPS.
            if (iDadosServico.ExigibilidadeISS == 4)
            {
                if (orig.ComplementoServicos[i].Servico.CodigoPais != null)
                    dDadosServico.CodigoPais = orig.ComplementoServicos[i].Servico.CodigoPais;
            }
            if (iTomador.Endereco != null)
            {
                dTomador.Endereco = new tcEndereco();
                dTomador.Endereco.Endereco = iTomador.Endereco.Endereco;
                dTomador.Endereco.Numero = iTomador.Endereco.Numero;
                dTomador.Endereco.Complemento = iTomador.Endereco.Complemento;
                dTomador.Endereco.Bairro = iTomador.Endereco.Bairro;
                dTomador.Endereco.CodigoMunicipioSpecified = iTomador.Endereco.CodigoMunicipioSpecified;
                dTomador.Endereco.CodigoMunicipio = iTomador.Endereco.CodigoMunicipio;
                dTomador.Endereco.Uf = iTomador.Endereco.Uf;
                dTomador.Endereco.Cep = iTomador.Endereco.Cep;
            }
            if (iTomador.Contato != null)
            {
                dTomador.Contato = new tcContato();
                dTomador.Contato.Telefone = iTomador.Contato.Telefone;
                dTomador.Contato.Email = iTomador.Contato.Email;
            }
            dInfDeclaracao.Intermediario = null;
            }
            return dest;
        }

        /// <summary>
        /// Builds a single-RPS GerarNfseEnvio from the first RPS of the common lot, ignoring any
        /// others. Compared with the lot conversion, it normalizes the RPS number, takes the
        /// special regime from configuration, sends ISS and rate only under Simples Nacional
        /// settings, and forces the withholding party when ISS is withheld.
        /// </summary>
        public GerarNfseEnvio ConverteGerarNfseEnvio(nfsetipos.BeltaroEnviarLoteRpsEnvio orig)
        {
            //inicializa o destino
            GerarNfseEnvio dest = new GerarNfseEnvio();
            //converte dados tcInfRps
            dest.Rps = new tcDeclaracaoPrestacaoServico();
            dest.Rps.InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();
            //original
            tcInfDeclaracaoPrestacaoServico dInfDeclaracao = dest.Rps.InfDeclaracaoPrestacaoServico;
            nfsetipos.tcInfDeclaracaoPrestacaoServico iInfDeclaracao = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
            dInfDeclaracao.Rps = new tcInfRps();
            tcInfRps dInfRps = dInfDeclaracao.Rps;
            nfsetipos.tcInfRps iInfRps = iInfDeclaracao.Rps;
            dInfDeclaracao.Competencia = iInfDeclaracao.Competencia;
            dInfDeclaracao.Servico = new tcDadosServico();
            tcDadosServico dDadosServico = dInfDeclaracao.Servico;
            nfsetipos.tcDadosServico iDadosServico = iInfDeclaracao.Servico;
            dInfRps.Id = "RPS_" + iInfRps.Id;
            dInfRps.IdentificacaoRps = new tcIdentificacaoRps();
            // The number is trimmed and parsed as Int32 to drop leading zeros, so " 000123"
            // becomes "123". Non-digit text or a value beyond Int32 throws.
            dInfRps.IdentificacaoRps.Numero = Convert.ToInt32(iInfRps.IdentificacaoRps.Numero.Trim()).ToString();
            dInfRps.IdentificacaoRps.Serie = iInfRps.IdentificacaoRps.Serie;
            dInfRps.IdentificacaoRps.Tipo = iInfRps.IdentificacaoRps.Tipo;
            dInfRps.DataEmissao = iInfRps.DataEmissao;
            dInfRps.Status = iInfRps.Status;
            dInfRps.RpsSubstituido = null;
            dInfDeclaracao.Id = "Declaracao_" + iInfRps.Id;
            // The configurator complement, when numeric and positive, overrides the special tax
            // regime sent for this prestador.
            String regimeEspecial = Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "EnviarRETEunapolis");
            int valorRegimeEspecial = 0;
            try
            {
                // An empty or non-numeric complement makes int.Parse throw. The exception is only
                // logged and valorRegimeEspecial stays 0, so the source regime is used.
                valorRegimeEspecial = int.Parse(regimeEspecial);
            }
            catch
            {
                nfsecomum.Log.WriteLine("Erro: EnviarRETEunapolis deve ser apenas números de 1 a 15 para atender a cidade de Eunápolis");
            }
            if (valorRegimeEspecial > 0)
            {
                dInfDeclaracao.RegimeEspecialTributacaoSpecified = true;
                // Convert.ToSByte parses the original text again. For example, "3" gives
                // RegimeEspecialTributacao 3, while a value above 127 throws OverflowException,
                // which is not caught here.
                dInfDeclaracao.RegimeEspecialTributacao = Convert.ToSByte(regimeEspecial);
            }
            else
            {
                dInfDeclaracao.RegimeEspecialTributacaoSpecified = iInfDeclaracao.RegimeEspecialTributacaoSpecified;
                dInfDeclaracao.RegimeEspecialTributacao = iInfDeclaracao.RegimeEspecialTributacao;
            }
            dInfDeclaracao.OptanteSimplesNacional = iInfDeclaracao.OptanteSimplesNacional;
            dInfDeclaracao.IncentivoFiscal = iInfDeclaracao.IncentivoFiscal;
            dDadosServico.Valores = new tcValoresDeclaracaoServico();
            tcValoresDeclaracaoServico dValores = dDadosServico.Valores;
            nfsetipos.tcValoresDeclaracaoServico iValores = iDadosServico.Valores;
            dValores.ValorServicos = iValores.ValorServicos;
            dValores.ValorDeducoesSpecified = iValores.ValorDeducoesSpecified;
            dValores.ValorDeducoes = iValores.ValorDeducoes;
            dValores.ValorPisSpecified = iValores.ValorPisSpecified;
            dValores.ValorPis = iValores.ValorPis;
            dValores.ValorCofinsSpecified = iValores.ValorCofinsSpecified;
            dValores.ValorCofins = iValores.ValorCofins;
            dValores.ValorInssSpecified = iValores.ValorInssSpecified;
            dValores.ValorInss = iValores.ValorInss;
            dValores.ValorIrSpecified = iValores.ValorIrSpecified;
            dValores.ValorIr = iValores.ValorIr;
            dValores.ValorCsllSpecified = iValores.ValorCsllSpecified;
            dValores.ValorCsll = iValores.ValorCsll;
            dValores.OutrasRetencoesSpecified = iValores.OutrasRetencoesSpecified;
            dValores.OutrasRetencoes = iValores.OutrasRetencoes;
            // ISS value and rate are omitted by default, and only the Simples Nacional branch
            // below can turn them back on.
            dValores.ValorIss = 0;
            dValores.ValorIssSpecified = false;
            dValores.Aliquota = 0;
            dValores.AliquotaSpecified = false;

            //Envia aliquota e valor ISS para SN
            if (dInfDeclaracao.OptanteSimplesNacional.Equals(1))
            {
                //Enviar aliquota ISS para SN?
                if (Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "enviaAliquotaSN").Trim().ToLower().Equals("sim"))
                {
                    dValores.Aliquota = iValores.Aliquota;
                    dValores.AliquotaSpecified = true;
                }
                //Enviar valor ISS para SN?
                if (Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "enviaValorIssSN").Trim().ToLower().Equals("sim"))
                {
                    dValores.ValorIss = iValores.ValorIss;
                    dValores.ValorIssSpecified = true;
                }
            }

            nfsecomum.Log.WriteLine("Incondicionado: " + iValores.DescontoIncondicionado.ToString());
            if (String.IsNullOrEmpty(iValores.DescontoIncondicionado.ToString()) || iValores.DescontoIncondicionado.ToString() == "0" || iValores.DescontoIncondicionado.ToString() == "0.00" || iValores.DescontoIncondicionado.ToString() == "0,00")
            {
                dValores.DescontoIncondicionadoSpecified = false;
            }
            else
            {
                dValores.DescontoIncondicionadoSpecified = iValores.DescontoIncondicionadoSpecified;
                dValores.DescontoIncondicionado = iValores.DescontoIncondicionado;
            }
            nfsecomum.Log.WriteLine("Condicionado: " + iValores.DescontoCondicionado.ToString());
            if (String.IsNullOrEmpty(iValores.DescontoCondicionado.ToString()) || iValores.DescontoCondicionado.ToString() == "0" || iValores.DescontoCondicionado.ToString() == "0.00" || iValores.DescontoCondicionado.ToString() == "0,00")
            {
                dValores.DescontoCondicionadoSpecified = false;
            }
            else
            {
                dValores.DescontoCondicionadoSpecified = iValores.DescontoCondicionadoSpecified;
                dValores.DescontoCondicionado = iValores.DescontoCondicionado;
            }
            dDadosServico.IssRetido = iDadosServico.IssRetido;
            // Withheld ISS (IssRetido 1) always sends ResponsavelRetencao 1. For any other value,
            // ResponsavelRetencao is neither set nor marked specified.
            if (dDadosServico.IssRetido == 1)
            {
                dDadosServico.ResponsavelRetencao = 1;
                dDadosServico.ResponsavelRetencaoSpecified = true;
            }
            dDadosServico.ItemListaServico = iDadosServico.ItemListaServico;
            dDadosServico.CodigoCnaeSpecified = iDadosServico.CodigoCnaeSpecified;
            dDadosServico.CodigoCnae = iDadosServico.CodigoCnae;
            dDadosServico.CodigoTributacaoMunicipio = iDadosServico.CodigoTributacaoMunicipio;
            dDadosServico.Discriminacao = iDadosServico.Discriminacao;
            dDadosServico.CodigoMunicipio = iDadosServico.CodigoMunicipio;
            dDadosServico.ExigibilidadeISS = iDadosServico.ExigibilidadeISS;
            dDadosServico.MunicipioIncidenciaSpecified = false;
            if (iDadosServico.ExigibilidadeISS == 1 || iDadosServico.ExigibilidadeISS == 6 || iDadosServico.ExigibilidadeISS == 7)
            {
                dDadosServico.MunicipioIncidenciaSpecified = true;
                dDadosServico.MunicipioIncidencia = iDadosServico.CodigoMunicipio;
            }
            dDadosServico.NumeroProcesso = iDadosServico.NumeroProcesso;
            dInfDeclaracao.Prestador = new tcIdentificacaoPrestador();
            dInfDeclaracao.Prestador.CpfCnpj = new tcCpfCnpj();
            dInfDeclaracao.Prestador.CpfCnpj.ItemElementName = iInfDeclaracao.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
            dInfDeclaracao.Prestador.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            dInfDeclaracao.Prestador.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            dInfDeclaracao.Tomador = new tcDadosTomador();
            tcDadosTomador dTomador = dInfDeclaracao.Tomador;
            nfsetipos.tcDadosTomador iTomador = iInfDeclaracao.Tomador;
            if (iTomador.IdentificacaoTomador != null)
            {
                dTomador.IdentificacaoTomador = new tcIdentificacaoTomador();
                if (iTomador.IdentificacaoTomador.CpfCnpj != null)
                {
                    dTomador.IdentificacaoTomador.CpfCnpj = new tcCpfCnpj();
                    dTomador.IdentificacaoTomador.CpfCnpj.ItemElementName = iTomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
                    dTomador.IdentificacaoTomador.CpfCnpj.Item = iTomador.IdentificacaoTomador.CpfCnpj.Item;
                }
                dTomador.IdentificacaoTomador.InscricaoMunicipal = iTomador.IdentificacaoTomador.InscricaoMunicipal;
            }
            dTomador.RazaoSocial = iTomador.RazaoSocial;
            if (iDadosServico.ExigibilidadeISS == 4)
            {
                // In this path the country override always reads ComplementoServicos[0], matching
                // the single RPS taken from ListaRps[0].
                if (orig.ComplementoServicos[0].Servico.CodigoPais != null)
                    dDadosServico.CodigoPais = orig.ComplementoServicos[0].Servico.CodigoPais;
            }
            if (iTomador.Endereco != null)
            {
                dTomador.Endereco = new tcEndereco();
                dTomador.Endereco.Endereco = iTomador.Endereco.Endereco;
                dTomador.Endereco.Numero = iTomador.Endereco.Numero;
                dTomador.Endereco.Complemento = iTomador.Endereco.Complemento;
                dTomador.Endereco.Bairro = iTomador.Endereco.Bairro;
                dTomador.Endereco.CodigoMunicipioSpecified = iTomador.Endereco.CodigoMunicipioSpecified;
                dTomador.Endereco.CodigoMunicipio = iTomador.Endereco.CodigoMunicipio;
                dTomador.Endereco.Uf = iTomador.Endereco.Uf;
                dTomador.Endereco.Cep = iTomador.Endereco.Cep;
            }
            if (iTomador.Contato != null)
            {
                dTomador.Contato = new tcContato();
                dTomador.Contato.Telefone = iTomador.Contato.Telefone;
                dTomador.Contato.Email = iTomador.Contato.Email;
            }
            dInfDeclaracao.Intermediario = null;
            return dest;
        }

        /// <summary>
        /// Maps the service's lot-submission reply to the common type using parallel choice arrays,
        /// where ItemsElementName[i] tells what Items[i] holds. ItemsElementName must be at least
        /// as long as Items. An element kind not listed here leaves both slots at their default
        /// values.
        /// </summary>
        private nfsetipos.EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(nfse_zalrozo_rtc.EnviarLoteRpsResposta orig)
        {
            //cria retorno
            nfsetipos.EnviarLoteRpsResposta dest = new nfsetipos.EnviarLoteRpsResposta();
            dest.Items = new object[orig.Items.Length];
            dest.ItemsElementName = new nfsetipos.ItemsChoiceType3[orig.Items.Length];
            for (int i = 0; i < orig.Items.Length; i++)
            {            
                if (orig.ItemsElementName[i] == ItemsChoiceType3.NumeroLote)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.NumeroLote;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == ItemsChoiceType3.DataRecebimento)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.DataRecebimento;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == ItemsChoiceType3.Protocolo)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.Protocolo;
                    dest.Items[i] = orig.Items[i];
                    // Stores the protocol in the instance field. A later reply on the same
                    // instance overwrites it.
                    protocolo = (String)orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == ItemsChoiceType3.ListaMensagemRetorno)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.ListaMensagemRetorno;
                    dest.Items[i] = new nfsetipos.ListaMensagemRetorno();
                    // Message lists are deep-copied into common types. The other kinds of item are
                    // shared by reference.
                    ConverteListaMensagemRetorno((ListaMensagemRetorno)orig.Items[i], (nfsetipos.ListaMensagemRetorno)dest.Items[i]);
                }
            }
            return dest;
        }

        /// <summary>
        /// Builds the service's lot query, copying the protocol unchanged with no number
        /// normalization.
        /// </summary>
        public ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(nfsetipos.BeltaroConsultarLoteRpsEnvio orig)
        {
            //inicializa cabecario do retorno
            ConsultarLoteRpsEnvio dest = new ConsultarLoteRpsEnvio();
            dest.Prestador = new tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_zalrozo_rtc.ItemChoiceType.Cnpj : nfse_zalrozo_rtc.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;
            return dest;
        }

        /// <summary>
        /// Situacao is copied, and the item is converted according to its exact runtime type, so
        /// subclasses are not matched. A null Item throws NullReferenceException at GetType. An
        /// item of any other type leaves dest.Item null.
        /// </summary>
        public nfsetipos.ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(nfse_zalrozo_rtc.ConsultarLoteRpsResposta orig)
        {
            nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();
            dest.Situacao = orig.Situacao;
            if (orig.Item.GetType() == typeof(ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(ListaMensagemRetornoLote))
            {
                dest.Item = new nfsetipos.ListaMensagemRetornoLote();
                ConverteListaMensagemRetornoLote((ListaMensagemRetornoLote)orig.Item, (nfsetipos.ListaMensagemRetornoLote)dest.Item);
            }
            else if (orig.Item.GetType() == typeof(ConsultarLoteRpsRespostaListaNfse))
            {
                dest.Item = new nfsetipos.ConsultarLoteRpsRespostaListaNfse();
                nfse_zalrozo_rtc.ConsultarLoteRpsRespostaListaNfse lrs = (ConsultarLoteRpsRespostaListaNfse)orig.Item;
                nfsetipos.tcCompNfse[] tC = new nfsetipos.tcCompNfse[lrs.CompNfse.Length];
                for (int i = 0; i < tC.Length; i++)
                {
                    tC[i] = new nfsetipos.tcCompNfse();
                    tC[i].Nfse = new nfsetipos.tcNfse();
                    // Every converted note is labelled version "2.00" regardless of what the
                    // service returned.
                    tC[i].Nfse.versao = "2.00";
                    tC[i].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                    nfse_zalrozo_rtc.tcInfNfse iInfnfse = lrs.CompNfse[i].Nfse.InfNfse;
                    nfsetipos.tcInfNfse dInfnfse = tC[i].Nfse.InfNfse;
                    ConverteNfse(iInfnfse, dInfnfse);
                }
                ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)dest.Item).CompNfse = tC;
            }
            return dest;
        }

        /// <summary>
        /// Used by BeltaroConsultarNfseRps. Numero, Serie and Tipo are copied as given, without
        /// trimming or removing leading zeros.
        /// </summary>
        public ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(nfsetipos.BeltaroConsultarNfseRpsEnvio orig)
        {
            //inicializa cabecario do retorno
            ConsultarNfseRpsEnvio dest = new ConsultarNfseRpsEnvio();
            dest.Prestador = new tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_zalrozo_rtc.ItemChoiceType.Cnpj : nfse_zalrozo_rtc.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
            dest.IdentificacaoRps = new tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;
            return dest;
        }

        /// <summary>
        /// Builds the same RPS query from a lot protocol "numero.serie[.tipo]", trimming every
        /// part. For example, " 0042 . A " gives Numero "42", Serie "A" and Tipo 1. A third part is
        /// parsed as sbyte, and a missing dot or a non-numeric number throws.
        /// </summary>
        public ConsultarNfseRpsEnvio ConverteConsultarNfseRpsLoteEnvio(nfsetipos.BeltaroConsultarLoteRpsEnvio orig)
        {
            //inicializa cabecario do retorno
            ConsultarNfseRpsEnvio dest = new ConsultarNfseRpsEnvio();
            dest.Prestador = new tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_zalrozo_rtc.ItemChoiceType.Cnpj : nfse_zalrozo_rtc.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            dest.IdentificacaoRps = new tcIdentificacaoRps();
            String[] rps = orig.ConsultarLoteRpsEnvio.Protocolo.Split('.');
            dest.IdentificacaoRps.Numero = Convert.ToInt32(rps[0].Trim()).ToString();
            dest.IdentificacaoRps.Serie = rps[1].Trim();
            dest.IdentificacaoRps.Tipo = rps.Length > 2 ? sbyte.Parse(rps[2].Trim()) : (sbyte)1;
            return dest;
        }

        /// <summary>
        /// Maps a generation-style reply to the common RPS-query reply. A message list or a
        /// CompNfse is converted, and any other item type leaves Item null.
        /// </summary>
        public nfsetipos.ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_zalrozo_rtc.GerarNfseResposta orig)
        {
            nfsetipos.ConsultarNfseRpsResposta dest = new nfsetipos.ConsultarNfseRpsResposta();
            //Trata o Resultado caso tenha ocorrido algum erro
            if (orig.Item.GetType() == typeof(ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            
            if (orig.Item.GetType() == typeof(tcCompNfse))
            {
                nfsetipos.tcCompNfse tCompNfse = new nfsetipos.tcCompNfse();
                tCompNfse.Nfse = new nfsetipos.tcNfse();
                tCompNfse.Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_zalrozo_rtc.tcInfNfse iInfNfse = ((tcCompNfse)orig.Item).Nfse.InfNfse;
                nfsetipos.tcInfNfse dInfNfse = tCompNfse.Nfse.InfNfse;
                ConverteNfse(iInfNfse, dInfNfse);
                dest.Item = tCompNfse;
            }
            return dest;
        }

        /// <summary>
        /// Builds the service's range query from the common one. A range bound longer than 11
        /// characters after trimming has its first four characters removed and is parsed as Int64
        /// to drop leading zeros. For example, "XXXX00000123" becomes "123". Shorter bounds are
        /// passed through unchanged.
        /// </summary>
        public ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(nfsetipos.BeltaroConsultarNfseEnvio orig)
        {
            //inicializa cabecario do retorno
            ConsultarNfseFaixaEnvio dest = new ConsultarNfseFaixaEnvio();
            dest.Prestador = new tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_zalrozo_rtc.ItemChoiceType.Cnpj : nfse_zalrozo_rtc.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;
            dest.Faixa = new nfse_zalrozo_rtc.ConsultarNfseFaixaEnvioFaixa();
            string faixaIni = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial;
            string faixafim = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal;
            if (faixaIni.Trim().Length > 11)
            {
                faixaIni = Int64.Parse(faixaIni.Substring(4)).ToString();
            }
            if (faixafim.Trim().Length > 11)
            {
                faixafim = Int64.Parse(faixafim.Substring(4)).ToString();
            }
            dest.Faixa.NumeroNfseInicial = faixaIni;
            dest.Faixa.NumeroNfseFinal = faixafim;
            dest.Pagina = orig.ConsultarNfseFaixaEnvio.Pagina;
            return dest;
        }

        /// <summary>
        /// Maps the range-query reply. LM01 marks a message-list reply and LM00 a note-list reply
        /// in the log. Any other item type leaves Item null.
        /// </summary>
        public nfsetipos.ConsultarNfseFaixaResposta ConverteConsultarNfseResposta(nfse_zalrozo_rtc.ConsultarNfseFaixaResposta orig)
        {
            nfsetipos.ConsultarNfseFaixaResposta dest = new nfsetipos.ConsultarNfseFaixaResposta();
            //Algum erro ocorreu no processamento da nota
            if (orig.Item.GetType() == typeof(ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                Log.WriteLine("LM01");
                ConverteListaMensagemRetorno((ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            else if (orig.Item.GetType() == typeof(nfse_zalrozo_rtc.ConsultarNfseFaixaRespostaListaNfse))
            {
                nfsecomum.Log.WriteLine("LM00");
                dest.Item = new nfsetipos.ConsultarNfseFaixaRespostaListaNfse();
                nfse_zalrozo_rtc.ConsultarNfseFaixaRespostaListaNfse lrs = (ConsultarNfseFaixaRespostaListaNfse)orig.Item;
                nfsetipos.tcCompNfse[] tC = new nfsetipos.tcCompNfse[lrs.CompNfse.Length];
                for (int i = 0; i < tC.Length; i++)
                {
                    tC[i] = new nfsetipos.tcCompNfse();
                    tC[i].Nfse = new nfsetipos.tcNfse();
                    tC[i].Nfse.versao = "2.00";
                    tC[i].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                    nfse_zalrozo_rtc.tcInfNfse iInfnfse = lrs.CompNfse[i].Nfse.InfNfse;
                    nfsetipos.tcInfNfse dInfnfse = tC[i].Nfse.InfNfse;
                    ConverteNfse(iInfnfse, dInfnfse);
                }
                ((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)dest.Item).CompNfse = tC;
            }
            return dest;
        }

        /// <summary>
        /// Builds the service's cancellation request. The NFS-e number follows the same
        /// over-11-characters rule as the range query. CodigoCancelamento is always marked
        /// specified, and MotivoCancelamento is fixed text regardless of input.
        /// </summary>
        public CancelarNfseEnvio ConverteCancelarNfseEnvio(nfsetipos.BeltaroCancelarNfseEnvio orig)
        {
            //inicializa cabecario do retorno
            CancelarNfseEnvio dest = new CancelarNfseEnvio();
            dest.Pedido = new tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;
            Log.WriteLine("ID Cancelamento: " + dest.Pedido.InfPedidoCancelamento.Id);
            Log.WriteLine("ID Orig Cancelamento: " + orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id);

            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new tcCpfCnpj();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_zalrozo_rtc.ItemChoiceType.Cnpj : nfse_zalrozo_rtc.ItemChoiceType.Cpf;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            string num = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            if (num.Trim().Length > 11)
            {
                num = Int64.Parse(num.Substring(4)).ToString();
            }
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = num;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;
            dest.Pedido.InfPedidoCancelamento.MotivoCancelamento = "Servico Nao Prestado";

            return dest;
        }

        /// <summary>
        /// Turns the raw cancellation reply text into the common response text. The exact text
        /// "Serviço indisponível no momento." maps to code E97. Otherwise the reply is parsed, and
        /// the first Codigo, Mensagem and Correcao anywhere become a single message. Replies with
        /// no Codigo element go to TrataRespostaCancelarNfse.
        /// </summary>
        public string ConverteCancelarNfseRespostaOrig(string respPref, nfsetipos.BeltaroCancelarNfseEnvio envio)
        {
            //inicializa cabecario do retorno
            String resposta = "";
            try
            {
                //SE RETORNAR A MENSAGEM SERVIÇO INDISPONÍVEL
                if (respPref.Equals("Serviço indisponível no momento."))
                {
                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E97</Codigo><Mensagem>" + respPref + "</Mensagem><Correcao> Tente novamente mais tarde!</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
                    return resposta;
                }
                XmlDocument docResp = new XmlDocument();
                XmlNodeList docListaMensagem = null;
                XmlNodeList docCodigo = null;
                XmlNodeList docMensagem = null;
                XmlNodeList docCorrecao = null;

                //converte Erro de Processamento da nota 
                docResp.LoadXml(respPref);
                docListaMensagem = docResp.GetElementsByTagName("ListaMensagemRetorno", "*");
                docCodigo = docResp.GetElementsByTagName("Codigo", "*");
                docMensagem = docResp.GetElementsByTagName("Mensagem", "*");
                docCorrecao = docResp.GetElementsByTagName("Correcao", "*");
                // GetElementsByTagName matches the whole local name, so CodigoMunicipio and
                // CodigoCancelamento are not counted as Codigo. A payload held as escaped text
                // inside CancelarNfseResult exposes no Codigo element here and falls through to
                // TrataRespostaCancelarNfse, which unwraps it.
                if (docCodigo != null && docCodigo.Count > 0)
                {
                    // Correcao may be absent and defaults to empty. A Codigo without any Mensagem
                    // element makes docMensagem[0] null, and the resulting NullReferenceException
                    // is handled by the catch block.
                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>" + docCodigo[0].InnerText + "</Codigo><Mensagem>" + docMensagem[0].InnerText + "</Mensagem><Correcao>" + (docCorrecao.Count > 0 ? docCorrecao[0].InnerText : "") + "</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
                }
                else
                {
                    resposta = TrataRespostaCancelarNfse(respPref, envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item);
                }
            }
            catch (Exception ex)
            {
                nfsecomum.Log.WriteLine("Nota com erro 2: catch: " + ex.Message);
                //converte Erro de Processamento da nota 
                resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E</Codigo><Mensagem>Verficiar Log do integrador para identificar erro</Mensagem><Correcao>" + ex.Message + "</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }
            return resposta;
        }

        /// <summary>
        /// Object-based mapping of a cancellation reply. A message list is deep-copied. A
        /// tcRetCancelamento becomes a one-element NfseCancelamento array labelled version "2.00".
        /// When the service's NfseCancelamento is null, dest is returned with Item null.
        /// </summary>
        public nfsetipos.CancelarNfseResposta ConverteCancelarNfseResposta(nfse_zalrozo_rtc.CancelarNfseResposta orig)
        {
            nfsetipos.CancelarNfseResposta dest = new nfsetipos.CancelarNfseResposta();
            //Trata o Resultado caso tenha ocorrido erro
            if (orig.Item.GetType() == typeof(ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            //Caso seja o retorno do cancelamento
            if (orig.Item.GetType() == typeof(tcRetCancelamento))
            {
                tcRetCancelamento retCancelamento = (tcRetCancelamento)orig.Item;
                if (retCancelamento.NfseCancelamento == null)
                    return dest;
                nfsetipos.RetCancelamento dRetCancelamento = new nfsetipos.RetCancelamento();
                dRetCancelamento.NfseCancelamento = new nfsetipos.tcCancelamentoNfse[1];
                dRetCancelamento.NfseCancelamento[0] = new nfsetipos.tcCancelamentoNfse();
                dRetCancelamento.NfseCancelamento[0].versao = "2.00";
                nfsetipos.tcConfirmacaoCancelamento dConfirmacao = new nfsetipos.tcConfirmacaoCancelamento();
                tcCancelamentoNfse nfseCancelamento = retCancelamento.NfseCancelamento;
                // Confirmacao must be non-null, since its Pedido is read next. Pedido and its
                // InfPedidoCancelamento, however, are optional.
                tcConfirmacaoCancelamento iConfirmacao = nfseCancelamento.Confirmacao;
                if (iConfirmacao.Pedido != null && iConfirmacao.Pedido.InfPedidoCancelamento != null)
                {
                    dConfirmacao.Pedido = new nfsetipos.tcPedidoCancelamento();
                    dConfirmacao.Pedido.InfPedidoCancelamento = new nfsetipos.tcInfPedidoCancelamento();
                    nfsetipos.tcInfPedidoCancelamento dInfPedido = dConfirmacao.Pedido.InfPedidoCancelamento;
                    tcInfPedidoCancelamento iInfPedido = iConfirmacao.Pedido.InfPedidoCancelamento;
                    dInfPedido.Id = iInfPedido.Id;
                    dInfPedido.CodigoCancelamento = iInfPedido.CodigoCancelamento;
                    dInfPedido.CodigoCancelamentoSpecified = true;
                    if (iInfPedido.IdentificacaoNfse != null)
                    {
                        nfse_zalrozo_rtc.tcIdentificacaoNfse iIdentNfse = iInfPedido.IdentificacaoNfse;
                        dInfPedido.IdentificacaoNfse = new nfsetipos.tcIdentificacaoNfse();
                        if (iIdentNfse.CpfCnpj != null)
                        {
                            dInfPedido.IdentificacaoNfse.CpfCnpj = new nfsetipos.tcCpfCnpj();
                            // The document is always marked as a CNPJ here, whatever kind the
                            // service reported.
                            dInfPedido.IdentificacaoNfse.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                            dInfPedido.IdentificacaoNfse.CpfCnpj.Item = iIdentNfse.CpfCnpj.Item;
                        }
                        dInfPedido.IdentificacaoNfse.InscricaoMunicipal = iIdentNfse.InscricaoMunicipal;
                        dInfPedido.IdentificacaoNfse.CodigoMunicipio = iIdentNfse.CodigoMunicipio;
                        dInfPedido.IdentificacaoNfse.Numero = iIdentNfse.Numero;
                    }
                }
                dConfirmacao.DataHora = iConfirmacao.DataHora;
                dRetCancelamento.NfseCancelamento[0].Confirmacao = dConfirmacao;
                dest.Item = dRetCancelamento;
            }
            return dest;
        }
        #endregion Conversao

        #region Métodos Privados
        /// <summary>
        /// Copies each code, message and correction into the common message array. A null or empty
        /// source leaves dest.MensagemRetorno as it was, which is null for the freshly created
        /// objects the callers pass in.
        /// </summary>
        private void ConverteListaMensagemRetorno(ListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
        {
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;
            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }

        /// <summary>
        /// Builds MensagemRetorno markup from XML nodes by reading the first three child nodes by
        /// position. Blank values after trimming get defaults: code E99, a "no message returned"
        /// text and a generic correction. For example, a node with only a child "X1" yields Codigo
        /// X1 together with both default texts. An empty node list yields an empty string.
        /// </summary>
        private void ConverteListaMensagemRetorno(XmlNodeList listadeerros, out String msgRetorno)
        {
            msgRetorno = "";
            String cod;
            String msg;
            String correcao;
            foreach (XmlNode node in listadeerros)
            {
                cod = (node.ChildNodes.Item(0) != null) ? node.ChildNodes.Item(0).InnerText : "";
                msg = (node.ChildNodes.Item(1) != null) ? node.ChildNodes.Item(1).InnerText : "";
                correcao = (node.ChildNodes.Item(2) != null) ? node.ChildNodes.Item(2).InnerText : "";
                if (cod.Trim().Equals("")) cod = "E99";
                if (msg.Trim().Equals("")) msg = "Não foi retornada mensagem de retorno!";
                if (correcao.Trim().Equals("")) correcao = "Verficar erro encontrado!";
                msgRetorno += "<MensagemRetorno><Codigo>" + cod + "</Codigo><Mensagem>" + msg + "</Mensagem><Correcao>" + correcao + "</Correcao></MensagemRetorno>";
            }
        }

        /// <summary>
        /// Lot messages carry the RPS they refer to, so every source message must have a non-null
        /// IdentificacaoRps. Correcao is not copied because only code and message are mapped.
        /// </summary>
        private void ConverteListaMensagemRetornoLote(ListaMensagemRetornoLote orig, nfsetipos.ListaMensagemRetornoLote dest)
        {
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;
            dest.MensagemRetorno = new nfsetipos.tcMensagemRetornoLote[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetornoLote();
                dest.MensagemRetorno[i].IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                dest.MensagemRetorno[i].IdentificacaoRps.Numero = orig.MensagemRetorno[i].IdentificacaoRps.Numero;
                dest.MensagemRetorno[i].IdentificacaoRps.Serie = orig.MensagemRetorno[i].IdentificacaoRps.Serie;
                dest.MensagemRetorno[i].IdentificacaoRps.Tipo = orig.MensagemRetorno[i].IdentificacaoRps.Tipo;
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
            }
        }

        /// <summary>
        /// Copies one note from the service type into the common type. NfseSubstituida,
        /// OutrasInformacoes, Intermediario and ConstrucaoCivil are always cleared, and the RPS
        /// status is always set to 1. When the service omits the declaration, the method returns
        /// after the header, values, prestador address and generating body.
        /// </summary>
        private void ConverteNfse(nfse_zalrozo_rtc.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            Log.WriteLine("LM03");
            nfseDest.Id = nfseOrig.Id;
            nfseDest.Numero = nfseOrig.Numero;
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;
            if (nfseOrig.ValoresNfse != null)
            {
                nfseDest.ValoresNfse = new nfsetipos.tcValoresNfse();
                nfseDest.ValoresNfse.BaseCalculo = nfseOrig.ValoresNfse.BaseCalculo;
                nfseDest.ValoresNfse.BaseCalculoSpecified = nfseOrig.ValoresNfse.BaseCalculoSpecified;
                nfseDest.ValoresNfse.Aliquota = nfseOrig.ValoresNfse.Aliquota;
                nfseDest.ValoresNfse.AliquotaSpecified = nfseOrig.ValoresNfse.AliquotaSpecified;
                nfseDest.ValoresNfse.ValorIss = nfseOrig.ValoresNfse.ValorIss;
                nfseDest.ValoresNfse.ValorIssSpecified = nfseOrig.ValoresNfse.ValorIssSpecified;
                nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.ValoresNfse.ValorLiquidoNfse;
            }
            nfseDest.ValorCredito = nfseOrig.ValorCredito;
            nfseDest.ValorCreditoSpecified = nfseOrig.ValorCreditoSpecified;
            // PrestadorServico itself must be non-null, since only its Endereco is tested.
            if (nfseOrig.PrestadorServico.Endereco != null)
            {
                // adiciona endereco na tabela endereco
                nfseDest.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco;
                nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero;
                nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento;
                nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.PrestadorServico.Endereco.CodigoMunicipioSpecified;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio;
                nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.PrestadorServico.Endereco.Uf;
                // The country code is converted to Int32 because the two types use different
                // representations. A value that Convert.ToInt32 cannot handle throws.
                nfseDest.EnderecoPrestadorServico.CodigoPais = Convert.ToInt32(nfseOrig.PrestadorServico.Endereco.CodigoPais);
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep;
            }
            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
                nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf;
            }
            if (nfseOrig.DeclaracaoPrestacaoServico == null)
                return;
            nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
            nfsetipos.tcInfDeclaracaoPrestacaoServico dInfDeclaracao = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            nfse_zalrozo_rtc.tcInfDeclaracaoPrestacaoServico iInfDeclaracao = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            dInfDeclaracao.Rps = new nfsetipos.tcInfRps();
            dInfDeclaracao.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
            dInfDeclaracao.Rps.IdentificacaoRps.Numero = iInfDeclaracao.Rps.IdentificacaoRps.Numero;
            dInfDeclaracao.Rps.IdentificacaoRps.Serie = iInfDeclaracao.Rps.IdentificacaoRps.Serie;
            dInfDeclaracao.Rps.IdentificacaoRps.Tipo = iInfDeclaracao.Rps.IdentificacaoRps.Tipo;
            dInfDeclaracao.Rps.DataEmissao = iInfDeclaracao.Rps.DataEmissao;
            dInfDeclaracao.Rps.Status = 1;
            dInfDeclaracao.Rps.RpsSubstituido = null;
            dInfDeclaracao.Competencia = iInfDeclaracao.Competencia;
            if (iInfDeclaracao.Servico != null)
            {
                dInfDeclaracao.Servico = new nfsetipos.tcDadosServico();
                nfse_zalrozo_rtc.tcDadosServico iDadosServico = iInfDeclaracao.Servico;
                nfsetipos.tcDadosServico dDadosServico = dInfDeclaracao.Servico;
                if (iDadosServico.Valores != null)
                {
                    dInfDeclaracao.Servico.Valores = new nfsetipos.tcValoresDeclaracaoServico();
                    nfse_zalrozo_rtc.tcValoresDeclaracaoServico iValoresDeclaracao = iDadosServico.Valores;
                    nfsetipos.tcValoresDeclaracaoServico dValoresDeclaracao = dDadosServico.Valores;
                    dValoresDeclaracao.ValorServicos = iValoresDeclaracao.ValorServicos;
                    dValoresDeclaracao.ValorDeducoesSpecified = iValoresDeclaracao.ValorDeducoesSpecified;
                    dValoresDeclaracao.ValorDeducoes = iValoresDeclaracao.ValorDeducoes;
                    dValoresDeclaracao.ValorPisSpecified = iValoresDeclaracao.ValorPisSpecified;
                    dValoresDeclaracao.ValorPis = iValoresDeclaracao.ValorPis;
                    dValoresDeclaracao.ValorCofinsSpecified = iValoresDeclaracao.ValorCofinsSpecified;
                    dValoresDeclaracao.ValorCofins = iValoresDeclaracao.ValorCofins;
                    dValoresDeclaracao.ValorInssSpecified = iValoresDeclaracao.ValorInssSpecified;
                    dValoresDeclaracao.ValorInss = iValoresDeclaracao.ValorInss;
                    dValoresDeclaracao.ValorIrSpecified = iValoresDeclaracao.ValorIrSpecified;
                    dValoresDeclaracao.ValorIr = iValoresDeclaracao.ValorIr;
                    dValoresDeclaracao.ValorCsllSpecified = iValoresDeclaracao.ValorCsllSpecified;
                    dValoresDeclaracao.ValorCsll = iValoresDeclaracao.ValorCsll;
                    dValoresDeclaracao.OutrasRetencoesSpecified = iValoresDeclaracao.OutrasRetencoesSpecified;
                    dValoresDeclaracao.OutrasRetencoes = iValoresDeclaracao.OutrasRetencoes;
                    dValoresDeclaracao.ValorIssSpecified = iValoresDeclaracao.ValorIssSpecified;
                    dValoresDeclaracao.ValorIss = iValoresDeclaracao.ValorIss;
                    dValoresDeclaracao.AliquotaSpecified = iValoresDeclaracao.AliquotaSpecified;
                    dValoresDeclaracao.Aliquota = iValoresDeclaracao.Aliquota;
                    dValoresDeclaracao.DescontoIncondicionadoSpecified = iValoresDeclaracao.DescontoIncondicionadoSpecified;
                    dValoresDeclaracao.DescontoIncondicionado = iValoresDeclaracao.DescontoIncondicionado;
                    dValoresDeclaracao.DescontoCondicionadoSpecified = iValoresDeclaracao.DescontoCondicionadoSpecified;
                    dValoresDeclaracao.DescontoCondicionado = iValoresDeclaracao.DescontoCondicionado;
                }
                dDadosServico.IssRetido = iDadosServico.IssRetido;
                dDadosServico.ResponsavelRetencaoSpecified = iDadosServico.ResponsavelRetencaoSpecified;
                dDadosServico.ResponsavelRetencao = iDadosServico.ResponsavelRetencao;
                dDadosServico.ItemListaServico = iDadosServico.ItemListaServico;
                dDadosServico.CodigoCnaeSpecified = iDadosServico.CodigoCnaeSpecified;
                dDadosServico.CodigoCnae = iDadosServico.CodigoCnae;
                dDadosServico.CodigoTributacaoMunicipio = iDadosServico.CodigoTributacaoMunicipio;
                dDadosServico.Discriminacao = iDadosServico.Discriminacao;
                dDadosServico.CodigoMunicipio = iDadosServico.CodigoMunicipio;
                dDadosServico.CodigoPais = iDadosServico.CodigoPais;
                dDadosServico.ExigibilidadeISS = iDadosServico.ExigibilidadeISS;
                dDadosServico.MunicipioIncidenciaSpecified = iDadosServico.MunicipioIncidenciaSpecified;
                dDadosServico.MunicipioIncidencia = iDadosServico.MunicipioIncidencia;
                dDadosServico.NumeroProcesso = iDadosServico.NumeroProcesso;
            }
            if (iInfDeclaracao.Prestador != null)
            {
                dInfDeclaracao.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                dInfDeclaracao.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                // The prestador document is always labelled a CNPJ, whatever the service reported.
                dInfDeclaracao.Prestador.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                dInfDeclaracao.Prestador.CpfCnpj.Item = iInfDeclaracao.Prestador.CpfCnpj.Item;
                dInfDeclaracao.Prestador.InscricaoMunicipal = iInfDeclaracao.Prestador.InscricaoMunicipal;
            }
            if (iInfDeclaracao.Tomador != null)
            {
                dInfDeclaracao.Tomador = new nfsetipos.tcDadosTomador();
                // When a Tomador is present, its IdentificacaoTomador and CpfCnpj are read without
                // null checks, so both must be present in the service reply.
                dInfDeclaracao.Tomador.IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador();
                dInfDeclaracao.Tomador.IdentificacaoTomador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                dInfDeclaracao.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = iInfDeclaracao.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_zalrozo_rtc.ItemChoiceType.Cnpj ? nfsetipos.ItemChoiceType.Cnpj : nfsetipos.ItemChoiceType.Cpf;
                dInfDeclaracao.Tomador.IdentificacaoTomador.CpfCnpj.Item = iInfDeclaracao.Tomador.IdentificacaoTomador.CpfCnpj.Item;
                dInfDeclaracao.Tomador.IdentificacaoTomador.InscricaoMunicipal = iInfDeclaracao.Tomador.IdentificacaoTomador.InscricaoMunicipal;
                dInfDeclaracao.Tomador.RazaoSocial = iInfDeclaracao.Tomador.RazaoSocial;
                if (iInfDeclaracao.Tomador.Endereco != null)
                {
                    dInfDeclaracao.Tomador.Endereco = new nfsetipos.tcEndereco();
                    dInfDeclaracao.Tomador.Endereco.Endereco = iInfDeclaracao.Tomador.Endereco.Endereco;
                    dInfDeclaracao.Tomador.Endereco.Numero = iInfDeclaracao.Tomador.Endereco.Numero;
                    dInfDeclaracao.Tomador.Endereco.Complemento = iInfDeclaracao.Tomador.Endereco.Complemento;
                    dInfDeclaracao.Tomador.Endereco.Bairro = iInfDeclaracao.Tomador.Endereco.Bairro;
                    dInfDeclaracao.Tomador.Endereco.CodigoMunicipioSpecified = iInfDeclaracao.Tomador.Endereco.CodigoMunicipioSpecified;
                    dInfDeclaracao.Tomador.Endereco.CodigoMunicipio = iInfDeclaracao.Tomador.Endereco.CodigoMunicipio;
                    dInfDeclaracao.Tomador.Endereco.Uf = iInfDeclaracao.Tomador.Endereco.Uf;
                    dInfDeclaracao.Tomador.Endereco.CodigoPais = Convert.ToInt32(iInfDeclaracao.Tomador.Endereco.CodigoPais);
                    dInfDeclaracao.Tomador.Endereco.Cep = iInfDeclaracao.Tomador.Endereco.Cep;
                }
                if (iInfDeclaracao.Tomador.Contato != null)
                {
                    dInfDeclaracao.Tomador.Contato = new nfsetipos.tcContato();
                    dInfDeclaracao.Tomador.Contato.Email = iInfDeclaracao.Tomador.Contato.Email;
                    dInfDeclaracao.Tomador.Contato.Telefone = iInfDeclaracao.Tomador.Contato.Telefone;
                }
            }
            dInfDeclaracao.Intermediario = null;
            dInfDeclaracao.ConstrucaoCivil = null;
            dInfDeclaracao.RegimeEspecialTributacaoSpecified = iInfDeclaracao.RegimeEspecialTributacaoSpecified;
            dInfDeclaracao.RegimeEspecialTributacao = iInfDeclaracao.RegimeEspecialTributacao;
            dInfDeclaracao.OptanteSimplesNacional = iInfDeclaracao.OptanteSimplesNacional;
            dInfDeclaracao.IncentivoFiscal = iInfDeclaracao.IncentivoFiscal;
        }

        /// <summary>
        /// Sends one operation as an rpc/encoded SOAP call whose header and data travel as CDATA
        /// strings, and returns the raw response body. The operation name becomes the body element.
        /// For example, "ConsultarNfsePorRps" gives &lt;def:ConsultarNfsePorRps&gt;.
        /// </summary>
        private string Transmite(string url, X509Certificate2 certificado, string operacao, string xml, string cnpj)
        {
            string cabecalho = CABECALHO2;
            if (operacao.Equals("GerarNfse")) cabecalho = CABECALHO;

            // These settings are process-wide. Forcing TLS 1.2 also affects every other
            // HttpWebRequest in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Each call adds another delegate to the static callback. When a multicast delegate
            // returns a value, the result is that of the last handler added. Every handler here
            // accepts only certificates with no policy errors.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            if (url.ToLower().StartsWith("https"))
            {
                webRequest.ClientCertificates.Add(certificado);
            }
            webRequest.Method = "POST";
            webRequest.ContentType = "text/xml;charset=UTF-8";
            webRequest.Headers.Add("SOAPAction", "");

            // The header and payload are wrapped in CDATA, so neither may contain the sequence
            // "]]>", or the envelope stops being well-formed. An XML declaration remaining inside
            // the payload ends up inside the CDATA, not directly after the Body start tag.
            string soap =
                    "<soapenv:Envelope " +
                        "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                        "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
                        "xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
                        "xmlns:def=\"http://DefaultNamespace\"" +
                        ">" +
                    "<soapenv:Header/>" +
                        "<soapenv:Body>" +
                        "<def:" + operacao + " soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
                        "<Nfsecabecmsg xsi:type=\"xsd:string\">" +
                        "<![CDATA[" + cabecalho + "]]>" +
                        "</Nfsecabecmsg>" +
                        "<Nfsedadosmsg xsi:type=\"xsd:string\">" +
                        "<![CDATA[" + xml + "]]>" +
                        "</Nfsedadosmsg>" +
                        "</def:" + operacao + ">" +
                    "</soapenv:Body></soapenv:Envelope>";

            //Removendo cabeçalho xml da SOAP
            soap = soap.Replace("<soapenv:Body><?xml version=\"1.0\"?>", "<soapenv:Body>");

            Log.WriteLine("URL DO SOAP: " + url);
            Log.WriteLine("soap: " + "\n" + soap);

            //GRAVA TIMEOUT NO LOG
            string timeoutComplemento = Funcoes.FunGenericas.BuscaComplementosConfigurador(cnpj, "Timeout").Trim();
            int timeout = 0;
            Int32.TryParse(timeoutComplemento, out timeout);

            // Only values above 100 seconds change the request. For example, "120" becomes 120000
            // ms, while "60" or an empty value keeps HttpWebRequest's default of 100000 ms. This
            // means the complement can only lengthen the wait.
            if (timeout > 100)
            {
                int timeoutAnterior = webRequest.Timeout;
                webRequest.Timeout = timeout * 1000;
                Log.WriteLine("Timeout alterado de " + timeoutAnterior + " para: " + webRequest.Timeout);
            }

            UTF8Encoding encoding = new UTF8Encoding();
            // ContentLength must be the UTF-8 byte count, not the character count. An accented
            // character such as "ç" takes two bytes, and using the string length would cut the
            // body short.
            byte[] bytes = encoding.GetBytes(soap);

            webRequest.ContentLength = bytes.Length;
            Stream writeStream = webRequest.GetRequestStream();
            writeStream.Write(bytes, 0, bytes.Length);
            writeStream.Close();

            // GetResponse throws WebException for HTTP error statuses. A SOAP fault returned with
            // status 500 therefore surfaces as an exception in the caller instead of being read
            // here.
            WebResponse webResponse = webRequest.GetResponse();
            StreamReader responseStream = new StreamReader(webResponse.GetResponseStream());
            string resultado = responseStream.ReadToEnd();
            responseStream.Close();
            return resultado;
        }

        /// <summary>
        /// Builds a reduced CompNfse from the service reply, holding the note number, verification
        /// code, issue date, RPS identification and competence. Optante Simples Nacional and
        /// incentive flags are fixed at 2, and the RPS status at 0. Any missing element makes an
        /// indexer return null and throw. The only caller in this class catches that and reports it
        /// as a message.
        /// </summary>
        private string MontaCompNfse(string respPrefeitura, string cnpj)
        {
            XmlDocument nfse = new XmlDocument();
            nfse.LoadXml(respPrefeitura);
            //busca o número da nota para preencher a tag que falta 
            string numeroNota = ""; 
            XmlNodeList docNumeroNotaResposta = nfse.GetElementsByTagName("Numero", "*");
            if((docNumeroNotaResposta != null) && (docNumeroNotaResposta.Count > 0))
            {
                // When the per-CNPJ parameter is false, the first Numero in document order goes
                // through retornaNumeroNfse. Otherwise the text is used exactly as received.
                if (Funcoes.FunGenericas.CarregaParamNumeroNotaPrefeitura(cnpj) == false)
                {
                    numeroNota = Funcoes.FunGenericas.retornaNumeroNfse(docNumeroNotaResposta[0].InnerText);
                }
                else numeroNota = docNumeroNotaResposta[0].InnerText;
            }

            // These lookups pass no namespace argument, so they match qualified names and miss
            // prefixed elements. The first IdentificacaoRps must hold number, series and type as
            // its first three child nodes, in that order.
            XmlNodeList rpsIdentificacao = nfse.GetElementsByTagName("IdentificacaoRps");
            XmlNodeList rpsInfo = nfse.GetElementsByTagName("InfDeclaracaoPrestacaoServico");
            string numRps = rpsIdentificacao[0].ChildNodes[0].InnerText;
            string serieRps = rpsIdentificacao[0].ChildNodes[1].InnerText;
            string tipoRps = rpsIdentificacao[0].ChildNodes[2].InnerText;
            // Competence is read as the second child of InfDeclaracaoPrestacaoServico, by
            // position. It is also written below as the RPS DataEmissao.
            string competencia = rpsInfo[0].ChildNodes[1].InnerText;

            //busca a data de emissão da nota e o código de verificação para poder montar o cancelamento
            XmlNodeList docDataEmissao = nfse.GetElementsByTagName("DataEmissao", "*");
            XmlNodeList docCodVer = nfse.GetElementsByTagName("CodigoVerificacao", "*");

            // DataEmissao here is the first one in document order, with the time part appended by
            // the caller. The verification code likewise comes from the first CodigoVerificacao
            // element.
            return "<CompNfse><Nfse><InfNfse><Numero>" + numeroNota + "</Numero>" +
                        "<CodigoVerificacao>" + docCodVer[0].InnerText + "</CodigoVerificacao><DataEmissao>" + docDataEmissao[0].InnerText + "</DataEmissao>" +
                        "<DeclaracaoPrestacaoServico>" +
                            "<InfDeclaracaoPrestacaoServico>" +
                                "<Rps>" +
                                    "<IdentificacaoRps>" +
                                        "<Numero>" + numRps + "</Numero>" +
                                        "<Serie>" + serieRps + "</Serie>" +
                                        "<Tipo>" + tipoRps + "</Tipo>" +
                                    "</IdentificacaoRps>" +
                                    "<DataEmissao>" + competencia + "</DataEmissao>" +
                                    " <Status>0</Status>" +
                                "</Rps>" +
                                "<Competencia>" + competencia + "</Competencia>" +
                                "<OptanteSimplesNacional>2</OptanteSimplesNacional>" +
                                "<IncentivoFiscal>2</IncentivoFiscal>" +
                            "</InfDeclaracaoPrestacaoServico>"+
                        "</DeclaracaoPrestacaoServico>"+
                    "</InfNfse>"+
                "</Nfse>" +
            "</CompNfse>";
        }
        #endregion Métodos Privados
    }
}
