using System;
using System.IO;
using System.Security;
using System.Xml.Serialization;
using nfse_zalrozo_rtc;
using plugins;
using Xunit;

namespace tests
{
    public class ConversoesTests
    {
        /// <summary>
        /// Added to root elements so that the root and all its unprefixed descendants are in the
        /// ABRASF default namespace.
        /// </summary>
        const string Abrasf = " xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
        /// <summary>
        /// One note, number 15, for RPS 101 series A type 1. A 1500.00 base at 2.00% gives the
        /// 30.00 ISS listed. Both addresses carry CodigoPais 1058, and the tomador carries a Cep,
        /// so that ConverteRespostasComNota can build a second note without them.
        /// </summary>
        const string CompNfse = "<CompNfse><Nfse><InfNfse Id=\"Nfse15\"><Numero>15</Numero><CodigoVerificacao>A1B2C3D4E</CodigoVerificacao><DataEmissao>2026-11-05</DataEmissao>" +
            "<ValoresNfse><BaseCalculo>1500.00</BaseCalculo><Aliquota>2.00</Aliquota><ValorIss>30.00</ValorIss><ValorLiquidoNfse>1500.00</ValorLiquidoNfse></ValoresNfse>" +
            "<PrestadorServico><Endereco><Endereco>Av. Brasil</Endereco><Numero>100</Numero><Uf>BA</Uf><CodigoPais>1058</CodigoPais><Cep>45820000</Cep></Endereco></PrestadorServico>" +
            "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>101</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>2026-11-05</DataEmissao><Status>1</Status></Rps>" +
            "<Competencia>2026-11-05</Competencia><Servico><Valores><ValorServicos>1500.00</ValorServicos></Valores><IssRetido>2</IssRetido><ItemListaServico>01.07</ItemListaServico><CodigoMunicipio>2910727</CodigoMunicipio><ExigibilidadeISS>1</ExigibilidadeISS></Servico>" +
            "<Prestador><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj></Prestador><Tomador><IdentificacaoTomador><CpfCnpj><Cpf>12345678909</Cpf></CpfCnpj></IdentificacaoTomador><RazaoSocial>Maria da Silva</RazaoSocial>" +
            "<Endereco><CodigoPais>1058</CodigoPais><Cep>45820000</Cep></Endereco></Tomador><OptanteSimplesNacional>2</OptanteSimplesNacional><IncentivoFiscal>2</IncentivoFiscal></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";
        /// <summary>
        /// A single E79 message with a Correcao, reused as the body of several responses; one case
        /// strips the Correcao out.
        /// </summary>
        const string Mensagens = "<ListaMensagemRetorno><MensagemRetorno><Codigo>E79</Codigo><Mensagem>Nota já cancelada</Mensagem><Correcao>Consulte a nota</Correcao></MensagemRetorno></ListaMensagemRetorno>";
        /// <summary>
        /// A confirmed cancellation of note 15, whose InfPedidoCancelamento has Id Cancel_15 and
        /// code 2, stamped 2026-12-10 10:30.
        /// </summary>
        const string Cancelamento = "<CancelarNfseResposta" + Abrasf + "><RetCancelamento><NfseCancelamento><Confirmacao><Pedido><InfPedidoCancelamento Id=\"Cancel_15\"><IdentificacaoNfse><Numero>15</Numero><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj>" +
            "<InscricaoMunicipal>12345</InscricaoMunicipal><CodigoMunicipio>2910727</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido>" +
            "<DataHora>2026-12-10T10:30:00</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";

        /// <summary>
        /// Typed as the concrete class rather than IPluginSolucao because the Converte methods are
        /// not part of that interface.
        /// </summary>
        readonly plugin_zalrozo_rtc plugin = new plugin_zalrozo_rtc();
        /// <summary>
        /// Read again for every test, since xUnit creates a new instance each time, so changes a
        /// test makes through Rps() never reach another test.
        /// </summary>
        readonly nfsetipos.BeltaroEnviarLoteRpsEnvio lote = Xml.Arquivo<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRpsSincrono.xml");

        static T Le<T>(string xml)
        {
            return Xml.Le<T>(new StringReader(xml));
        }

        nfsetipos.tcInfDeclaracaoPrestacaoServico Rps()
        {
            // Returns the same first RPS object of the lote each time, so fields a test sets
            // through it are what the next conversion reads.
            return lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
        }

        [Fact]
        public void ConverteLoteParaOLayoutDaPrefeitura()
        {
            // Sets both the value and its Specified flag, because XmlSerializer writes a member
            // only while its Specified partner is true; without the flag the ResponsavelRetencao
            // check on the XML below would fail.
            Rps().Servico.ResponsavelRetencao = 2;
            Rps().Servico.ResponsavelRetencaoSpecified = true;
            EnviarLoteRpsEnvio envio = plugin.ConverteEnviarLoteRpsResposta(lote);
            tcInfDeclaracaoPrestacaoServico dec = envio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
            // Expected Ids: the declaration pads RPS 103 to six digits, Declaracao_000103, while
            // the RPS Id keeps it unpadded, RPS_103.
            Assert.Equal("Declaracao_000103", dec.Id);
            Assert.Equal("RPS_103", dec.Rps.Id);
            // nfsetipos keeps these values under Servico.CodigoNbs, IBSCBS.cIndOp and
            // IBSCBS.valores.trib.gIBSCBS.cClassTrib, but the test expects them flat under the
            // prefeitura's Servico as cNBS, cIndOp and cClassTrib.
            Assert.Equal("115021000", dec.Servico.cNBS);
            Assert.Equal("000", dec.Servico.CST);
            Assert.Equal("000001", dec.Servico.cClassTrib);
            Assert.Equal("100301", dec.Servico.cIndOp);
            Assert.True(dec.Servico.MunicipioIncidenciaSpecified);
            Assert.Equal(2910727, dec.Servico.MunicipioIncidencia);
            // Only the conditional discount is expected, 50.00; DescontoIncondicionado stays
            // unspecified and so must be absent from the serialized XML.
            Assert.False(dec.Servico.Valores.DescontoIncondicionadoSpecified);
            Assert.Equal(50.00m, dec.Servico.Valores.DescontoCondicionado);

            StringWriter xml = new StringWriter();
            new XmlSerializer(typeof(EnviarLoteRpsEnvio)).Serialize(xml, envio);
            // The lote is expected to serialize with Id Lote_1 and the layout version attribute
            // 2.01.
            Assert.Contains("<LoteRps Id=\"Lote_1\" versao=\"2.01\">", xml.ToString());
            // Carriage returns are removed so the check holds for either line ending. The eight
            // spaces are four levels of XmlSerializer's two-space indent (EnviarLoteRpsEnvio,
            // LoteRps, ListaRps, Rps), so the declaration must sit directly inside Rps.
            Assert.Contains("<Rps>\n        <InfDeclaracaoPrestacaoServico Id=\"Declaracao_000103\">", xml.ToString().Replace("\r", ""));
            // The choice identifier on CpfCnpj decides the element name, so the prestador must
            // come out as Cnpj and the tomador as Cpf.
            Assert.Contains("<Cnpj>11222333000181</Cnpj>", xml.ToString());
            Assert.Contains("<Cpf>12345678909</Cpf>", xml.ToString());
            Assert.Contains("<ResponsavelRetencao>2</ResponsavelRetencao>", xml.ToString());
            Assert.DoesNotContain("DescontoIncondicionado", xml.ToString());
        }

        [Fact]
        public void ConverteGerarNfseComComplementosDoSimplesNacional()
        {
            // Sets IssRetido to 1 without touching ResponsavelRetencao; the result is still
            // expected to carry ResponsavelRetencao 1, marked as specified.
            Rps().Servico.IssRetido = 1;
            tcInfDeclaracaoPrestacaoServico dec = plugin.ConverteGerarNfseEnvio(lote).Rps.InfDeclaracaoPrestacaoServico;
            Assert.Equal("103", dec.Rps.IdentificacaoRps.Numero);
            // RegimeEspecialTributacao 3, aliquota 2.00 and ISS 20.00 are expected only under CNPJ
            // 11222333000181 with its complements, as the next test shows them dropped under
            // another CNPJ or with OptanteSimplesNacional 2.
            Assert.True(dec.RegimeEspecialTributacaoSpecified);
            Assert.Equal(3, dec.RegimeEspecialTributacao);
            Assert.True(dec.Servico.Valores.AliquotaSpecified);
            Assert.Equal(2.00m, dec.Servico.Valores.Aliquota);
            Assert.True(dec.Servico.Valores.ValorIssSpecified);
            Assert.Equal(20.00m, dec.Servico.Valores.ValorIss);
            Assert.True(dec.Servico.ResponsavelRetencaoSpecified);
            Assert.Equal(1, dec.Servico.ResponsavelRetencao);
            Assert.Equal(2910727, dec.Servico.MunicipioIncidencia);
            Assert.False(dec.Servico.Valores.DescontoIncondicionadoSpecified);
            Assert.True(dec.Servico.Valores.DescontoCondicionadoSpecified);
        }

        [Fact]
        public void ConverteGerarNfseSemComplementosOuForaDoSimplesNacional()
        {
            // Uses this CNPJ as one without complements, so BuscaComplementosConfigurador returns
            // an empty string for each key and none of the four optional values may be specified.
            lote.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item = "99888777000166";
            tcInfDeclaracaoPrestacaoServico dec = plugin.ConverteGerarNfseEnvio(lote).Rps.InfDeclaracaoPrestacaoServico;
            Assert.False(dec.RegimeEspecialTributacaoSpecified);
            Assert.False(dec.Servico.Valores.AliquotaSpecified);
            Assert.False(dec.Servico.Valores.ValorIssSpecified);
            Assert.False(dec.Servico.ResponsavelRetencaoSpecified);

            // Restored because the rest of the test reuses the same lote; after that,
            // OptanteSimplesNacional 2 on its own is expected to drop the aliquota and the ISS.
            lote.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item = "11222333000181";
            Rps().OptanteSimplesNacional = 2;
            dec = plugin.ConverteGerarNfseEnvio(lote).Rps.InfDeclaracaoPrestacaoServico;
            Assert.False(dec.Servico.Valores.AliquotaSpecified);
            Assert.False(dec.Servico.Valores.ValorIssSpecified);
        }

        [Fact]
        public void ExigibilidadeExportacaoUsaPaisDoComplemento()
        {
            // ExigibilidadeISS 4, the case the test name calls export, is expected in both
            // conversions to take CodigoPais 1058 from the complements and to leave
            // MunicipioIncidencia unspecified, where the other tests expect 2910727.
            Rps().Servico.ExigibilidadeISS = 4;
            tcDadosServico servicoLote = plugin.ConverteEnviarLoteRpsResposta(lote).LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico;
            tcDadosServico servicoGerar = plugin.ConverteGerarNfseEnvio(lote).Rps.InfDeclaracaoPrestacaoServico.Servico;
            Assert.Equal("1058", servicoLote.CodigoPais);
            Assert.Equal("1058", servicoGerar.CodigoPais);
            Assert.False(servicoLote.MunicipioIncidenciaSpecified);
            Assert.False(servicoGerar.MunicipioIncidenciaSpecified);
        }

        [Fact]
        public void ConverteConsultas()
        {
            nfsetipos.BeltaroConsultarLoteRpsEnvio consultaLote = Xml.Arquivo<nfsetipos.BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps.xml");
            ConsultarLoteRpsEnvio envioLote = plugin.ConverteConsultarLoteRpsEnvio(consultaLote);
            // ConsultarLoteRps.xml is expected to convert to protocol 102.A.1, keeping the CNPJ
            // choice.
            Assert.Equal("102.A.1", envioLote.Protocolo);
            Assert.Equal(ItemChoiceType.Cnpj, envioLote.Prestador.CpfCnpj.ItemElementName);
            Assert.Equal("11222333000181", envioLote.Prestador.CpfCnpj.Item);

            // A protocol splits on its dots: 000102.A .2 gives Numero 102 with the leading zeros
            // dropped, Serie A with the space trimmed, and Tipo 2. The Cpf choice set next must
            // also carry over.
            consultaLote.ConsultarLoteRpsEnvio.Protocolo = "000102.A .2";
            consultaLote.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cpf;
            ConsultarNfseRpsEnvio rpsLote = plugin.ConverteConsultarNfseRpsLoteEnvio(consultaLote);
            Assert.Equal("102", rpsLote.IdentificacaoRps.Numero);
            Assert.Equal("A", rpsLote.IdentificacaoRps.Serie);
            Assert.Equal(2, rpsLote.IdentificacaoRps.Tipo);
            Assert.Equal(ItemChoiceType.Cpf, rpsLote.Prestador.CpfCnpj.ItemElementName);
            //sem o tipo no protocolo, consulta o RPS tipo 1
            consultaLote.ConsultarLoteRpsEnvio.Protocolo = "102.A";
            Assert.Equal(1, plugin.ConverteConsultarNfseRpsLoteEnvio(consultaLote).IdentificacaoRps.Tipo);

            // The RPS number 101 and inscrição 12345 are expected unchanged from
            // ConsultarNfseRps.xml.
            ConsultarNfseRpsEnvio rps = plugin.ConverteConsultarNfseRpsEnvio(Xml.Arquivo<nfsetipos.BeltaroConsultarNfseRpsEnvio>("ConsultarNfseRps.xml"));
            Assert.Equal("101", rps.IdentificacaoRps.Numero);
            Assert.Equal("12345", rps.Prestador.InscricaoMunicipal);

            nfsetipos.BeltaroConsultarNfseEnvio consultaFaixa = Xml.Arquivo<nfsetipos.BeltaroConsultarNfseEnvio>("ConsultarNfse.xml");
            // Only the final number is changed, to 16, so the expected initial number 15 and page
            // 1 come from ConsultarNfse.xml or from the conversion itself.
            consultaFaixa.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal = "16";
            ConsultarNfseFaixaEnvio faixa = plugin.ConverteConsultarNfseEnvio(consultaFaixa);
            Assert.Equal("15", faixa.Faixa.NumeroNfseInicial);
            Assert.Equal("16", faixa.Faixa.NumeroNfseFinal);
            Assert.Equal("1", faixa.Pagina);
        }

        [Fact]
        public void ConverteRespostasComNota()
        {
            // The prefeitura's answer to an RPS query is read as GerarNfseResposta and converted
            // into a ConsultarNfseRpsResposta whose Item holds the tcCompNfse. The number stays 15
            // here, with no year prefix, and the date-only 2026-11-05 becomes midnight of that
            // day.
            nfsetipos.ConsultarNfseRpsResposta rps = plugin.ConverteConsultarNfseRpsResposta(Le<GerarNfseResposta>("<GerarNfseResposta" + Abrasf + ">" + CompNfse + "</GerarNfseResposta>"));
            nfsetipos.tcInfNfse nota = ((nfsetipos.tcCompNfse)rps.Item).Nfse.InfNfse;
            Assert.Equal("15", nota.Numero);
            Assert.Equal("A1B2C3D4E", nota.CodigoVerificacao);
            Assert.Equal(new DateTime(2026, 11, 5), nota.DataEmissao);
            Assert.Equal(30.00m, nota.ValoresNfse.ValorIss);
            Assert.Equal(1058, nota.EnderecoPrestadorServico.CodigoPais);
            nfsetipos.tcInfDeclaracaoPrestacaoServico dec = nota.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            Assert.Equal("101", dec.Rps.IdentificacaoRps.Numero);
            Assert.Equal(1500.00m, dec.Servico.Valores.ValorServicos);
            Assert.Equal("11222333000181", dec.Prestador.CpfCnpj.Item);
            Assert.Equal(nfsetipos.ItemChoiceType.Cpf, dec.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName);
            Assert.Equal(1058, dec.Tomador.Endereco.CodigoPais);

            //endereços sem CodigoPais e Cep (opcionais no layout)
            string outra = CompNfse.Replace("<CodigoPais>1058</CodigoPais>", "").Replace("<Cep>45820000</Cep></Endereco></Tomador>", "</Endereco></Tomador>").Replace(">15<", ">16<");
            nota = ((nfsetipos.tcCompNfse)plugin.ConverteConsultarNfseRpsResposta(Le<GerarNfseResposta>("<GerarNfseResposta" + Abrasf + ">" + outra + "</GerarNfseResposta>")).Item).Nfse.InfNfse;
            // A missing CodigoPais is expected as 0, the int default, and a missing Cep as null.
            Assert.Equal(0, nota.EnderecoPrestadorServico.CodigoPais);
            Assert.Null(nota.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Tomador.Endereco.Cep);

            // Two notes in one ListaNfse must keep their order, 15 then 16, and Situacao 4 must
            // carry over.
            nfsetipos.ConsultarLoteRpsResposta lote = plugin.ConverteConsultarLoteRpsResposta(Le<ConsultarLoteRpsResposta>("<ConsultarLoteRpsResposta" + Abrasf + "><Situacao>4</Situacao><ListaNfse>" + CompNfse + outra + "</ListaNfse></ConsultarLoteRpsResposta>"));
            Assert.Equal(4, lote.Situacao);
            Assert.Equal("15", ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)lote.Item).CompNfse[0].Nfse.InfNfse.Numero);
            Assert.Equal("16", ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)lote.Item).CompNfse[1].Nfse.InfNfse.Numero);

            nfsetipos.ConsultarNfseFaixaResposta faixa = plugin.ConverteConsultarNfseResposta(Le<ConsultarNfseFaixaResposta>("<ConsultarNfseFaixaResposta" + Abrasf + "><ListaNfse>" + CompNfse + outra + "</ListaNfse></ConsultarNfseFaixaResposta>"));
            Assert.Equal("A1B2C3D4E", ((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)faixa.Item).CompNfse[0].Nfse.InfNfse.CodigoVerificacao);
            Assert.Equal("16", ((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)faixa.Item).CompNfse[1].Nfse.InfNfse.Numero);
        }

        [Fact]
        public void ConverteRespostasComMensagens()
        {
            // When the answer holds messages instead of a note, Item is expected to hold a
            // ListaMensagemRetorno.
            nfsetipos.ConsultarNfseRpsResposta rps = plugin.ConverteConsultarNfseRpsResposta(Le<GerarNfseResposta>("<GerarNfseResposta" + Abrasf + ">" + Mensagens + "</GerarNfseResposta>"));
            Assert.Equal("E79", ((nfsetipos.ListaMensagemRetorno)rps.Item).MensagemRetorno[0].Codigo);

            nfsetipos.ConsultarLoteRpsResposta lote = plugin.ConverteConsultarLoteRpsResposta(Le<ConsultarLoteRpsResposta>("<ConsultarLoteRpsResposta" + Abrasf + "><Situacao>3</Situacao>" + Mensagens + "</ConsultarLoteRpsResposta>"));
            Assert.Equal(3, lote.Situacao);
            Assert.Equal("Nota já cancelada", ((nfsetipos.ListaMensagemRetorno)lote.Item).MensagemRetorno[0].Mensagem);

            // The lote variant with ListaMensagemRetornoLote must keep each message's
            // IdentificacaoRps.
            lote = plugin.ConverteConsultarLoteRpsResposta(Le<ConsultarLoteRpsResposta>("<ConsultarLoteRpsResposta" + Abrasf + "><Situacao>3</Situacao><ListaMensagemRetornoLote><MensagemRetorno>" +
                "<IdentificacaoRps><Numero>103</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps><Codigo>E12</Codigo><Mensagem>RPS duplicado</Mensagem></MensagemRetorno></ListaMensagemRetornoLote></ConsultarLoteRpsResposta>"));
            nfsetipos.tcMensagemRetornoLote mensagemLote = ((nfsetipos.ListaMensagemRetornoLote)lote.Item).MensagemRetorno[0];
            Assert.Equal("103", mensagemLote.IdentificacaoRps.Numero);
            Assert.Equal("E12", mensagemLote.Codigo);

            nfsetipos.ConsultarNfseFaixaResposta faixa = plugin.ConverteConsultarNfseResposta(Le<ConsultarNfseFaixaResposta>("<ConsultarNfseFaixaResposta" + Abrasf + ">" + Mensagens + "</ConsultarNfseFaixaResposta>"));
            Assert.Equal("Consulte a nota", ((nfsetipos.ListaMensagemRetorno)faixa.Item).MensagemRetorno[0].Correcao);
        }

        [Fact]
        public void ConverteCancelamento()
        {
            // Numero is in the year-plus-11-digit form here, and the conversion is expected to
            // send the prefeitura only 15, dropping the 2026 prefix and the zeros.
            nfsetipos.BeltaroCancelarNfseEnvio pedido = Le<nfsetipos.BeltaroCancelarNfseEnvio>("<BeltaroCancelarNfseEnvio" + Abrasf + "><CancelarNfseEnvio><Pedido><InfPedidoCancelamento Id=\"Cancel_15\">" +
                "<IdentificacaoNfse><Numero>202600000000015</Numero><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><CodigoMunicipio>2910727</CodigoMunicipio></IdentificacaoNfse>" +
                "<CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido></CancelarNfseEnvio></BeltaroCancelarNfseEnvio>");
            tcInfPedidoCancelamento envio = plugin.ConverteCancelarNfseEnvio(pedido).Pedido.InfPedidoCancelamento;
            Assert.Equal("Cancel_15", envio.Id);
            Assert.Equal("15", envio.IdentificacaoNfse.Numero);
            Assert.Equal(2910727, envio.IdentificacaoNfse.CodigoMunicipio);
            Assert.True(envio.CodigoCancelamentoSpecified);
            Assert.Equal(2, envio.CodigoCancelamento);
            // Cancellation code 2 is expected to map to the text Servico Nao Prestado.
            Assert.Equal("Servico Nao Prestado", envio.MotivoCancelamento);

            // The Orig conversion takes the raw reply text. Non-XML text is expected as message
            // E97 when it is this unavailability text, and as code E for other text such as Erro
            // interno.
            Assert.Contains("<MensagemRetorno><Codigo>E97</Codigo><Mensagem>Serviço indisponível no momento.</Mensagem>", plugin.ConverteCancelarNfseRespostaOrig("Serviço indisponível no momento.", pedido));
            Assert.Contains("<MensagemRetorno><Codigo>E79</Codigo><Mensagem>Nota já cancelada</Mensagem><Correcao>Consulte a nota</Correcao></MensagemRetorno>", plugin.ConverteCancelarNfseRespostaOrig("<CancelarNfseResposta" + Abrasf + ">" + Mensagens + "</CancelarNfseResposta>", pedido));
            Assert.Contains("<MensagemRetorno><Codigo>E</Codigo>", plugin.ConverteCancelarNfseRespostaOrig("Erro interno", pedido));
            //mensagem da prefeitura sem Correcao (opcional no layout)
            Assert.Contains("<MensagemRetorno><Codigo>E79</Codigo><Mensagem>Nota já cancelada</Mensagem><Correcao></Correcao></MensagemRetorno>", plugin.ConverteCancelarNfseRespostaOrig("<CancelarNfseResposta" + Abrasf + ">" + Mensagens.Replace("<Correcao>Consulte a nota</Correcao>", "") + "</CancelarNfseResposta>", pedido));
            // Escaping the XML mimics a string SOAP result. The confirmation is expected to be
            // rebuilt without the Id attribute on InfPedidoCancelamento and with its DataHora
            // kept.
            string confirmado = plugin.ConverteCancelarNfseRespostaOrig("<CancelarNfseResponse><CancelarNfseResult>" + SecurityElement.Escape(Cancelamento) + "</CancelarNfseResult></CancelarNfseResponse>", pedido);
            Assert.Contains("<InfPedidoCancelamento><IdentificacaoNfse><Numero>15</Numero><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><CodigoMunicipio>2910727</CodigoMunicipio></IdentificacaoNfse>" +
                "<CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>2026-12-10T10:30:00</DataHora>", confirmado);

            // The typed conversion of the same confirmation must keep the number, the code, and
            // DataHora parsed as 2026-12-10 10:30; with messages instead, Item becomes a
            // ListaMensagemRetorno.
            nfsetipos.CancelarNfseResposta resposta = plugin.ConverteCancelarNfseResposta(Le<CancelarNfseResposta>(Cancelamento));
            nfsetipos.tcCancelamentoNfse cancelamento = ((nfsetipos.RetCancelamento)resposta.Item).NfseCancelamento[0];
            Assert.Equal("15", cancelamento.Confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            Assert.Equal(2, cancelamento.Confirmacao.Pedido.InfPedidoCancelamento.CodigoCancelamento);
            Assert.Equal(new DateTime(2026, 12, 10, 10, 30, 0), cancelamento.Confirmacao.DataHora);
            resposta = plugin.ConverteCancelarNfseResposta(Le<CancelarNfseResposta>("<CancelarNfseResposta" + Abrasf + ">" + Mensagens + "</CancelarNfseResposta>"));
            Assert.Equal("E79", ((nfsetipos.ListaMensagemRetorno)resposta.Item).MensagemRetorno[0].Codigo);
        }
    }
}
