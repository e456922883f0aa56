/*
 * Builds ABRASF requests with LINQ to XML, wraps them in a SOAP envelope, posts them to the
 * production or homologation endpoint and reads fields from the reply. Every operation goes
 * through Envia. Envia leaves the raw reply in XMLRetornoWS, the parsed reply in oRetorno and any
 * failure text in Erro and ErroXML. The public methods then read oRetorno through Valor. Fields
 * are written only by the calls that set them, so a reused instance keeps earlier values.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Dll_Dratetec_NFSe.Assinatura;
using Dll_Dratetec_NFSe.Enuns;

namespace Dll_Dratetec_NFSe
{
    // Web service municipal, ABRASF 2.02 sobre SOAP 1.1.
    public class NFSe
    {
        /// <summary>
        /// ns qualifies every element built by E and looked up by Valor; nsWS qualifies the SOAP
        /// operation wrappers and the SOAPAction.
        /// </summary>
        static XNamespace ns = "http://www.abrasf.org.br/nfse.xsd", nsWS = "http://nfse.abrasf.org.br";

        public string Numero = "", Verificador = "", DataHora = "", Erro = "", ErroXML = "", XMLRetornoWS = "";
        XDocument oRetorno;

        public bool GeraNFse(string lcxml, int lnWS)
        {
            if (!Envia("GerarNfse", lcxml, lnWS))
                return false;
            // Valor takes the first match anywhere in the reply, so document order decides which
            // Numero is read.
            Numero = Valor(oRetorno, "Numero");
            Verificador = Valor(oRetorno, "CodigoVerificacao");
            DataHora = Valor(oRetorno, "DataEmissao");
            return true;
        }

        public bool CancelaNFSe(string lcNumeroNFSe, short lnTipoId, string lcIdentificador, string lcInscricaoMunicipal, string lcCodMunicipioIBGE, Configuracao.OperacaoCancelamento OperCancel, out string lcDataHoraCancelamento, int lnWS)
        {
            string lcAssinado;
            // The request Id is C plus the number, so 123 gives C123, and lnTipo 2 signs
            // InfPedidoCancelamento. Configuracao.Certificado must hold a certificate with a
            // private key before this runs.
            new AssinaturaEnvelopes().Assinar(E("CancelarNfseEnvio", E("Pedido", E("InfPedidoCancelamento", new XAttribute("Id", "C" + lcNumeroNFSe),
                E("IdentificacaoNfse", E("Numero", lcNumeroNFSe), CpfCnpj(lnTipoId, lcIdentificador), E("InscricaoMunicipal", lcInscricaoMunicipal), E("CodigoMunicipio", lcCodMunicipioIBGE)),
                E("CodigoCancelamento", (int)OperCancel)))).ToString(), 2, Configuracao.Certificado, out lcAssinado);
            bool lOK = Envia("CancelarNfse", lcAssinado, lnWS);
            lcDataHoraCancelamento = lOK ? Valor(oRetorno, "DataHora") : "";
            return lOK;
        }

        // Uma linha por NFS-e: número, verificador, emissão, valor dos serviços e situação.
        public bool ConsultaNFSe(string lcNumeroNFSeInicial, string lcNumeroNFSeFinal, short lnTipoId, string lcIdentificador, string lcInscricaoMunicipal, out string lcRetornoFormatado, int lnWS)
        {
            // The query is sent unsigned and always asks for page 1 only.
            bool lOK = Envia("ConsultarNfseFaixa", E("ConsultarNfseFaixaEnvio", E("Prestador", CpfCnpj(lnTipoId, lcIdentificador), E("InscricaoMunicipal", lcInscricaoMunicipal)),
                E("Faixa", E("NumeroNfseInicial", lcNumeroNFSeInicial), E("NumeroNfseFinal", lcNumeroNFSeFinal)), E("Pagina", 1)).ToString(), lnWS);
            // Each CompNfse yields a line like "5 | AB12 | <emissão> | 100.00 | Normal", marked
            // Cancelada when it has a direct NfseCancelamento child.
            lcRetornoFormatado = lOK ? string.Concat(oRetorno.Descendants(ns + "CompNfse").Select(n => string.Join(" | ", Valor(n, "Numero"), Valor(n, "CodigoVerificacao"),
                Valor(n, "DataEmissao"), Valor(n, "ValorServicos"), n.Element(ns + "NfseCancelamento") == null ? "Normal" : "Cancelada") + "\r\n")) : "";
            return lOK;
        }

        static XElement E(string lcTag, params object[] oConteudo)
        {
            return new XElement(ns + lcTag, oConteudo);
        }

        static XElement CpfCnpj(short lnTipoId, string lcIdentificador)
        {
            // lnTipoId 1 sends Cpf; any other value sends Cnpj.
            return E("CpfCnpj", E(lnTipoId == 1 ? "Cpf" : "Cnpj", lcIdentificador));
        }

        static string Valor(XContainer oXml, string lcTag)
        {
            return oXml.Descendants(ns + lcTag).Select(e => e.Value).FirstOrDefault() ?? "";
        }

        bool Envia(string lcOperacao, string lcDados, int lnWS)
        {
            XNamespace nsSoap = "http://schemas.xmlsoap.org/soap/envelope/";
            // The header and data go in as strings, so they become escaped text inside
            // nfseCabecMsg and nfseDadosMsg rather than child elements.
            string lcEnvelope = new XElement(nsSoap + "Envelope", new XElement(nsSoap + "Body", new XElement(nsWS + (lcOperacao + "Request"),
                new XElement(nsWS + "nfseCabecMsg", E("cabecalho", new XAttribute("versao", "2.02"), E("versaoDados", "2.02")).ToString()),
                new XElement(nsWS + "nfseDadosMsg", lcDados)))).ToString();
            try
            {
                // lnWS 1 selects production; every other value selects homologation.
                HttpWebRequest oRequisicao = (HttpWebRequest)WebRequest.Create(lnWS == 1 ? Configuracao.URLProducao : Configuracao.URLHomologacao);
                oRequisicao.Method = "POST";
                oRequisicao.ContentType = "text/xml; charset=utf-8";
                oRequisicao.Headers.Add("SOAPAction", nsWS.NamespaceName + "/" + lcOperacao);
                if (Configuracao.Certificado != null)
                    oRequisicao.ClientCertificates.Add(Configuracao.Certificado);
                using (StreamWriter oEnvio = new StreamWriter(oRequisicao.GetRequestStream()))
                    oEnvio.Write(lcEnvelope);
                // The outputXML text is itself an XML document and is parsed a second time.
                // Network errors, a missing outputXML and malformed XML all end in the catch.
                XMLRetornoWS = XDocument.Load(oRequisicao.GetResponse().GetResponseStream()).Descendants(nsWS + "outputXML").First().Value;
                oRetorno = XDocument.Parse(XMLRetornoWS);
            }
            catch (Exception ex)
            {
                Erro = ex.Message;
                return false;
            }

            // A reply carrying ListaMensagemRetorno still counts as a failure; Erro gets one line
            // per message, in the form "Codigo - Mensagem Correcao".
            XElement oMensagens = oRetorno.Descendants(ns + "ListaMensagemRetorno").FirstOrDefault();
            if (oMensagens == null)
                return true;
            ErroXML = oMensagens.ToString();
            Erro = string.Concat(oMensagens.Elements().Select(m => Valor(m, "Codigo") + " - " + Valor(m, "Mensagem") + " " + Valor(m, "Correcao") + "\r\n"));
            return false;
        }
    }
}
