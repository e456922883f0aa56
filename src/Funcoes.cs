/*
 * Static helpers that indent XML, check XML against the nfse.xsd found beside the assembly, and
 * send a mail through SMTP.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Dll_Dratetec_NFSe.Enuns;

namespace Dll_Dratetec_NFSe
{
    public static class Funcoes
    {
        public static string IdentaXml(string XML)
        {
            // XDocument.ToString indents by two spaces, so "<a><b/></a>" comes back with "  <b />"
            // on its own line.
            return XDocument.Parse(XML).ToString();
        }

        public static void ValidaSchemaXML(string lcXML)
        {
            // The schema is looked up next to the assembly file through its CodeBase, not in the
            // working directory.
            string lcSchema = new Uri(new Uri(typeof(Funcoes).Assembly.CodeBase), "nfse.xsd").LocalPath;
            if (!File.Exists(lcSchema))
                throw new SchemaXmlException("Schema não encontrado: " + lcSchema);

            XmlSchemaSet oSchemas = new XmlSchemaSet();
            oSchemas.Add(null, lcSchema);
            try
            {
                // Validation problems do not throw; each one is appended with CRLF to
                // Configuracao.MSGValidacaoSchema, which is how callers learn the result.
                XDocument.Parse(lcXML).Validate(oSchemas, (s, e) => Configuracao.MSGValidacaoSchema += e.Message + "\r\n");
            }
            catch (XmlException ex)
            {
                // Malformed input such as "<a>" ends up in the same message string.
                Configuracao.MSGValidacaoSchema += ex.Message;
            }
        }

        public static bool Email(string lcSMTP, string lcLogin, string lcSenha, int lnPorta, bool lSSL, string lcRemetente, string lcNomeRemetente, string lcDestinatario, string lcNomeDestinatario, string lcDestinatarioAlternativo, string lcMensagem, string lcCaminhoAnexo, string lcAssunto, out string lcMensagemErro)
        {
            lcMensagemErro = "";
            try
            {
                using (MailMessage oMensagem = new MailMessage(new MailAddress(lcRemetente, lcNomeRemetente), new MailAddress(lcDestinatario, lcNomeDestinatario)) { Subject = lcAssunto, Body = lcMensagem })
                {
                    if (lcDestinatarioAlternativo != "")
                        oMensagem.CC.Add(lcDestinatarioAlternativo);
                    if (lcCaminhoAnexo != "")
                        oMensagem.Attachments.Add(new Attachment(lcCaminhoAnexo));
                    new SmtpClient(lcSMTP, lnPorta) { EnableSsl = lSSL, Credentials = new NetworkCredential(lcLogin, lcSenha) }.Send(oMensagem);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure returns false with its message, for example an invalid address, a
                // missing attachment file or an SMTP error.
                lcMensagemErro = ex.Message;
                return false;
            }
        }
    }
}
