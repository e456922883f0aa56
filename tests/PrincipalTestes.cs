/*
 * xUnit tests that drive Principal through real dialogs, files, an SMTP server on local port 2525
 * and the homologation service, using exemplo/rps.xml as the sample RPS. A static constructor
 * answers every dialog automatically. The last test runs Exemplo.Main and checks its console
 * output.
 */
using System;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using System.Xml;
using Dll_Dratetec_NFSe;
using Xunit;

namespace Testes
{
    public class PrincipalTestes
    {
        Principal oPrincipal = new Principal();
        string lcA, lcB, lcRps = System.IO.File.ReadAllText("exemplo/rps.xml");
        static string lcTitulos = "";

        // Responde aos diálogos: primeiro item da lista e OK.
        static PrincipalTestes()
        {
            // Idle also fires inside the modal loop of ShowDialog, so each open form has its title
            // recorded, its first list item selected and DialogResult set to OK, which closes it.
            Application.Idle += (s, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(oJanela =>
            {
                // lcTitulos is static and only grows, so titles from every test in the class add
                // up.
                lcTitulos += oJanela.Text;
                oJanela.Controls.OfType<ListBox>().ToList().ForEach(oLista => oLista.SelectedIndex = 0);
                oJanela.DialogResult = DialogResult.OK;
            });
        }

        [Fact]
        public void MensagensVersaoEIdentacao()
        {
            oPrincipal.Teste();
            oPrincipal.Sobre();
            Assert.Contains("Dratetec SistemasFulano says:", lcTitulos);
            Assert.Equal("1.0.0.0", oPrincipal.getVersion());
            Assert.Contains("\n  <b />", oPrincipal.IdentaXml("<a><b/></a>"));
        }

        [Fact]
        public void ValidaXml()
        {
            Assert.True(oPrincipal.ValidaXml(lcRps, out lcA), lcA);
            // Dropping Status and putting text where a decimal is expected must fail, with Status
            // named in the message.
            Assert.False(oPrincipal.ValidaXml(lcRps.Replace("<Status>1</Status>", "").Replace("100.00", "cem"), out lcA));
            Assert.Contains("Status", lcA);
            Assert.False(oPrincipal.ValidaXml("<a>", out lcA));
        }

        [Fact]
        public void CertificadoAssinaturaEQRCode()
        {
            oPrincipal.PegaNomeCertificado(out lcA, out lcB);
            Assert.Contains("CN=", lcA);
            oPrincipal.AssinaXML(lcRps, out lcA);
            XmlDocument oXml = new XmlDocument();
            oXml.LoadXml(lcA);
            SignedXml oAssinatura = new SignedXml(oXml);
            // CheckSignature without arguments uses the certificate in the signature's own
            // KeyInfo.
            oAssinatura.LoadXml((XmlElement)oXml.GetElementsByTagName("Signature")[0]);
            Assert.True(oAssinatura.CheckSignature());
            oPrincipal.GerarQRCode("AB12", "", "1", "2026-12-13", "202600000000123", "");
            Assert.EndsWith("&numero=123", new ZXing.BarcodeReader().Decode(new System.Drawing.Bitmap("202600000000123.png")).Text);
        }

        [Fact]
        public void Email()
        {
            Assert.True(oPrincipal.Email("127.0.0.1", "", "", 2525, 0, "a@b.com", "A", "c@d.com", "C", "e@f.com", "Olá", "exemplo/rps.xml", "NFS-e", out lcA), lcA);
            Assert.False(oPrincipal.Email("127.0.0.1", "", "", 2525, 0, "a@b.com", "A", "c@d.com", "C", "", "Olá", "nada", "NFS-e", out lcA));
            Assert.NotEmpty(lcA);
        }

        [Fact]
        public void GeraConsultaECancelaNFSe()
        {
            System.IO.StringWriter oSaida = new System.IO.StringWriter();
            Console.SetOut(oSaida);
            Exemplo.Main();
            // Backreferences force the query line to repeat the issued 15-digit number and
            // verifier, with value 100.00 and status Normal, followed by a cancellation time
            // starting with 20.
            Assert.Matches("NFS-e: (\\d{15}) Verificador: (\\w+)\n\\1 \\| \\2 \\| .+ \\| 100.00 \\| Normal\r\n.+\nCancelada em: 20", oSaida.ToString());
            Assert.False(oPrincipal.GeraNFSe("", out lcA, out lcA, out lcA, out lcA, out lcA, out lcA, 3));
            Assert.False(oPrincipal.CancelaNFSe("1", 2, "", "", "", 3, out lcA, out lcA, out lcA, out lcA, 2));
            oPrincipal.AssinaXML(lcRps, out lcRps);
            oPrincipal.GeraNFSe(lcRps, out lcA, out lcA, out lcA, out lcA, out lcB, out lcA, 2);
            // Sending the same signed RPS a second time must make the service answer with error
            // messages in the fifth output.
            oPrincipal.GeraNFSe(lcRps, out lcA, out lcA, out lcA, out lcA, out lcB, out lcA, 2);
            Assert.Contains("ListaMensagemRetorno", lcB);
            oPrincipal.CancelaNFSe("1", 2, "", "", "", 1, out lcA, out lcB, out lcA, out lcA, 2);
            Assert.NotEmpty(lcB);
        }
    }
}
