using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Xml;
using System.Xml.Linq;
using Dll_Dratetec_NFSe.Enuns;

namespace Dll_Dratetec_NFSe
{
    public static class Funcoes
    {
        public static string IdentaXml(string XML)
        {
            return XDocument.Parse(XML).ToString();
        }

        // O schema fica ao lado da DLL, já que a pasta de trabalho do host COM é qualquer uma.
        public static void ValidaSchemaXML(string lcXML)
        {
            string lcSchema = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Funcoes).Assembly.CodeBase).LocalPath), "nfse.xsd");
            if (!File.Exists(lcSchema))
                throw new SchemaXmlException("Schema não encontrado: " + lcSchema);

            XmlReaderSettings oConfig = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            oConfig.Schemas.Add(null, lcSchema);
            oConfig.ValidationEventHandler += (s, e) => Configuracao.MSGValidacaoCertificado += e.Message + "\r\n";
            try
            {
                using (XmlReader oLeitor = XmlReader.Create(new StringReader(lcXML), oConfig))
                    while (oLeitor.Read()) { }
            }
            catch (XmlException ex)
            {
                Configuracao.MSGValidacaoCertificado += ex.Message;
            }
        }

        public static bool Email(string lcSMTP, string lcLogin, string lcSenha, int lnPorta, bool lSSL, string lcRemetente, string lcNomeRemetente, string lcDestinatario, string lcNomeDestinatario, string lcDestinatarioAlternativo, string lcMensagem, string lcCaminhoAnexo, string lcAssunto, out string lcMensagemErro)
        {
            lcMensagemErro = "";
            try
            {
                using (MailMessage oMensagem = new MailMessage(new MailAddress(lcRemetente, lcNomeRemetente), new MailAddress(lcDestinatario, lcNomeDestinatario)))
                using (SmtpClient oSmtp = new SmtpClient(lcSMTP, lnPorta) { EnableSsl = lSSL, Credentials = new NetworkCredential(lcLogin, lcSenha) })
                {
                    if (lcDestinatarioAlternativo != "")
                        oMensagem.CC.Add(lcDestinatarioAlternativo);
                    if (lcCaminhoAnexo != "")
                        oMensagem.Attachments.Add(new Attachment(lcCaminhoAnexo));
                    oMensagem.Subject = lcAssunto;
                    oMensagem.Body = lcMensagem;
                    oSmtp.Send(oMensagem);
                }
                return true;
            }
            catch (Exception ex)
            {
                lcMensagemErro = ex.Message;
                return false;
            }
        }
    }
}
