/*
 * Signs XML with the given certificate by appending an enveloped XML-DSig signature (RSA-SHA1 over
 * a SHA-1 digest) for every element of one tag. The tag is InfDeclaracaoPrestacaoServico when
 * lnTipo is 1 and InfPedidoCancelamento for any other value.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Dll_Dratetec_NFSe.Assinatura
{
    public class AssinaturaEnvelopes
    {
        // lnTipo: 1 assina os RPS, 2 o pedido de cancelamento.
        public void Assinar(string lcxml, int lnTipo, X509Certificate2 oCertificado, out string lcXmlAssinado)
        {
            // Whitespace is kept so that the canonical form being digested matches the text later
            // sent; reformatting the signed output would break the digest.
            XmlDocument oXml = new XmlDocument { PreserveWhitespace = true };
            oXml.LoadXml(lcxml);
            string lcTag = lnTipo == 1 ? "InfDeclaracaoPrestacaoServico" : "InfPedidoCancelamento";

            foreach (XmlElement oElemento in oXml.GetElementsByTagName(lcTag))
            {
                SignedXml oAssinatura = new SignedXml(oXml) { SigningKey = oCertificado.PrivateKey };
                oAssinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                // Each signed element needs an Id attribute, which the reference points at by
                // fragment: Id C123 gives #C123.
                Reference oReferencia = new Reference("#" + oElemento.GetAttribute("Id")) { DigestMethod = SignedXml.XmlDsigSHA1Url };
                oReferencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                oReferencia.AddTransform(new XmlDsigC14NTransform());
                oAssinatura.AddReference(oReferencia);
                oAssinatura.KeyInfo.AddClause(new KeyInfoX509Data(oCertificado));
                oAssinatura.ComputeSignature();
                // GetXml builds the signature in a separate document, so it is imported before
                // being appended to the parent after the signed element.
                oElemento.ParentNode.AppendChild(oXml.ImportNode(oAssinatura.GetXml(), true));
            }
            lcXmlAssinado = oXml.OuterXml;
        }
    }
}
