using System;
using System.Drawing;
using System.IO;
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
        static string lcTitulos = "", lcPasta = AppDomain.CurrentDomain.BaseDirectory;

        // Responde aos diálogos modais como o usuário: primeiro item da lista e OK.
        static PrincipalTestes()
        {
            Application.Idle += (s, e) =>
            {
                foreach (Form oJanela in Application.OpenForms.Cast<Form>().ToList())
                {
                    lcTitulos += oJanela.Text;
                    foreach (ListBox oLista in oJanela.Controls.OfType<ListBox>())
                        oLista.SelectedIndex = 0;
                    oJanela.DialogResult = DialogResult.OK;
                }
            };
        }

        static string Rps()
        {
            return File.ReadAllText(lcPasta + "rps.xml").Replace("<Numero>1<", "<Numero>" + DateTime.Now.Ticks + "<");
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
            string lcErro;
            Assert.True(oPrincipal.ValidaXml(Rps(), out lcErro), lcErro);
            Assert.False(oPrincipal.ValidaXml(Rps().Replace("<Status>1</Status>", "").Replace("100.00", "cem"), out lcErro));
            Assert.Contains("Status", lcErro);
            Assert.Contains("cem", lcErro);
            Assert.False(oPrincipal.ValidaXml("<a>", out lcErro));
        }

        [Fact]
        public void CertificadoEAssinatura()
        {
            string lcCertificado, lcMensagem, lcAssinado;
            oPrincipal.PegaNomeCertificado(out lcCertificado, out lcMensagem);
            Assert.Contains("CN=", lcCertificado);
            oPrincipal.AssinaXML(Rps(), out lcAssinado);
            XmlDocument oXml = new XmlDocument { PreserveWhitespace = true };
            oXml.LoadXml(lcAssinado);
            SignedXml oAssinatura = new SignedXml(oXml);
            oAssinatura.LoadXml((XmlElement)oXml.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            Assert.True(oAssinatura.CheckSignature());
        }

        [Fact]
        public void QRCode()
        {
            oPrincipal.GerarQRCode("AB12", "", "11222333000181", "2026-12-13", "202600000000123", lcPasta);
            Assert.EndsWith("&numero=123", new ZXing.BarcodeReader().Decode(new Bitmap(lcPasta + "202600000000123.png")).Text);
        }

        [Fact]
        public void Email()
        {
            string lcErro;
            Assert.True(oPrincipal.Email("127.0.0.1", "", "", 2525, 0, "a@b.com", "A", "c@d.com", "C", "e@f.com", "Olá", lcPasta + "rps.xml", "NFS-e", out lcErro), lcErro);
            Assert.False(oPrincipal.Email("127.0.0.1", "", "", 2525, 0, "a@b.com", "A", "c@d.com", "C", "", "Olá", "/nao/existe", "NFS-e", out lcErro));
            Assert.NotEmpty(lcErro);
        }

        [Fact]
        public void GeraConsultaECancelaNFSe()
        {
            string lcRps, lcNumero, lcVerificador, lcDataHora, lcErro, lcXMLErro, lcRetorno, lcFormatado;
            oPrincipal.AssinaXML(Rps(), out lcRps);
            oPrincipal.GeraNFSe(lcRps, out lcNumero, out lcVerificador, out lcDataHora, out lcErro, out lcXMLErro, out lcRetorno, 2);
            Assert.Equal(15, lcNumero.Length);
            string lcNota = lcNumero;
            oPrincipal.GeraNFSe(lcRps, out lcNumero, out lcVerificador, out lcDataHora, out lcErro, out lcXMLErro, out lcRetorno, 2);
            Assert.Contains("ListaMensagemRetorno", lcXMLErro);
            oPrincipal.CancelaNFSe(lcNota, 2, "11222333000181", "12345", "3136702", 1, out lcDataHora, out lcErro, out lcXMLErro, out lcRetorno, 2);
            Assert.NotEmpty(lcDataHora);
            oPrincipal.ConsultaNFSe(lcNota, lcNota, 2, "11222333000181", "12345", out lcFormatado, out lcErro, out lcXMLErro, out lcRetorno, 2);
            Assert.StartsWith(lcNota + " | ", lcFormatado);
            Assert.Contains("| 100.00 | Cancelada", lcFormatado);
            oPrincipal.CancelaNFSe("1", 2, "11222333000181", "12345", "3136702", 1, out lcDataHora, out lcErro, out lcXMLErro, out lcRetorno, 2);
            Assert.NotEmpty(lcErro);
        }

        [Fact]
        public void ParametrosInvalidos()
        {
            string lcA, lcB, lcC, lcD, lcE, lcF;
            Assert.False(oPrincipal.GeraNFSe("", out lcA, out lcB, out lcC, out lcD, out lcE, out lcF, 3));
            Assert.False(oPrincipal.CancelaNFSe("1", 2, "", "", "", 3, out lcA, out lcB, out lcC, out lcD, 2));
        }
    }
}
