/*
 * Exposes a COM-visible facade for issuing, cancelling and querying electronic service invoices;
 * each of these calls creates a fresh NFSe object, forwards the arguments to it and copies its
 * Erro, ErroXML and XMLRetornoWS properties into out parameters. The web service choice arrives as
 * 1 or 2 and is checked before any request, and bad choices are reported through a message box,
 * not an exception. Certificate selection stores the chosen certificate in the shared static
 * Configuracao.Certificado, which AssinaXML reads, so selecting first avoids a second prompt. The
 * class also wraps email sending, XML indentation and schema validation helpers, QR code image
 * generation and the assembly version.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using Dll_Dratetec_NFSe.Assinatura;
using Dll_Dratetec_NFSe.Enuns;
using ZXing.QrCode;
using ZXing;
using ZXing.Common;

namespace Dll_Dratetec_NFSe
{
    /// <summary>
    /// COM clients create this class through the ProgId, and AutoDual builds the class interface
    /// from the public members, so adding, removing or reordering public members changes the layout
    /// that early-bound clients depend on.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Dratetec_NSfe.Principal")]
    public class Principal
    {
        public void Teste()
        {
            // Shows a fixed message box so a COM client can confirm that the object was created.
            MessageBox.Show("Se está mensagem foi exibida sua dll foi instanciada com sucesso..","Dratetec Sistemas");
        }

        public void Sobre()
        {
            MessageBox.Show("Obrigado por usar.\r\nDratetec Sistemas.\r\nDll desenvolvida por Dossiê Sistemas.","Fulano says:");
        }
        /// <summary>
        /// Returns false only when lnWS is outside 1..2; after a request it returns true whether
        /// ONFSe.GeraNFse succeeded or not, so the outcome must be read from the out values.
        /// Number, verification code and date/time are copied only on success, while the web
        /// service response XML is copied in both branches.
        /// </summary>
        public bool GeraNFSe(string lcxml, out string lcNumeroNota, out string lcVerificador, out string lcDataHora, out string lcErro,out string lcXMLErro, out string lcXMLRetornoWS, int lnWS)
        {
            // C# requires every out parameter to be assigned before any return, so the early
            // return below hands back empty strings.
            lcNumeroNota = "";
            lcVerificador = "";
            lcDataHora = "";
            NFSe ONFSe = new NFSe();
            lcErro = "";
            lcXMLErro = "";
            lcXMLRetornoWS = "";

            if(lnWS<1 || lnWS > 2)
            {
                MessageBox.Show("Defina um webservice válido, 1-Produção  2-Homologação.", "Dratetec Sistemas");
                return false;
            }

            if (ONFSe.GeraNFse(lcxml, lnWS))
            {
                lcNumeroNota = ONFSe.Numero;
                lcVerificador = ONFSe.Verificador;
                lcDataHora = ONFSe.DataHora;
                lcErro = ONFSe.Erro;
                lcXMLErro = ONFSe.ErroXML;
            }
            else
            {
                lcErro = ONFSe.Erro;
                lcXMLErro = ONFSe.ErroXML;
            }

            lcXMLRetornoWS = ONFSe.XMLRetornoWS;
            return true;

        }
        /// <summary>
        /// Maps lnTipoOperacao to a cancellation reason: 1, 2 and 4 are accepted, and every other
        /// value, 3 included, shows a message and returns false before lnWS is even checked. After
        /// any request it returns true; the response XML is copied only when ONFSe.CancelaNFSe
        /// succeeds, and lcDataHoraCancelamento is filled directly by that call.
        /// </summary>
        public bool CancelaNFSe(string lcNumeroNFSe, short lnTipoId, string lcIdentificador, string lcInscricaoMunicipal, string lcCodMunicipioIBGE, short lnTipoOperacao, out string lcDataHoraCancelamento, out string lcErro, out string lcXMLErro,out string lcXMLRetornoWS, int lnWS)
        {
            lcDataHoraCancelamento = "";
            lcXMLErro = "";
            lcErro = "";
            lcXMLRetornoWS = "";
            Configuracao.OperacaoCancelamento OperCancel;
            switch (lnTipoOperacao)
            {
                case 1:
                    OperCancel = Configuracao.OperacaoCancelamento.Erro;
                    break;
                case 2:
                    OperCancel = Configuracao.OperacaoCancelamento.ServicoNaoPrestado;
                    break;
                case 4:
                    OperCancel = Configuracao.OperacaoCancelamento.Duplicidade;
                    break;
                default:
                    MessageBox.Show("Opção de cancelamento inválida.", "Atenção");
                    return false;
            }

            if (lnWS < 1 || lnWS > 2)
            {
                MessageBox.Show("Defina um webservice válido, 1-Produção  2-Homologação.", "Dratetec Sistemas");
                return false;
            }

            NFSe ONFSe = new NFSe();            
            if (ONFSe.CancelaNFSe(lcNumeroNFSe, lnTipoId, lcIdentificador, lcInscricaoMunicipal, lcCodMunicipioIBGE, OperCancel, out lcDataHoraCancelamento, lnWS))
            {
                lcErro = ONFSe.Erro;
                lcXMLErro = ONFSe.ErroXML;
                lcXMLRetornoWS = ONFSe.XMLRetornoWS;
            }
            else
            {
                lcErro = ONFSe.Erro;
                lcXMLErro = ONFSe.ErroXML;
            }
            return true;
        }

        /// <summary>
        /// Passes the start and end numbers to ONFSe.ConsultaNFSe, which writes lcRetornoFormatado
        /// directly; lcXMLRetornoWS is copied only on success. Returns false only for an lnWS
        /// outside 1..2, otherwise true.
        /// </summary>
        public bool ConsultaNFSe(string lcNumeroNFSeInicial, string lcNumeroNFSeFinal, short lnTipoId, string lcIdentificador, string lcInscricaoMunicipal,out string lcRetornoFormatado, out string lcErro,out string lcXMLErro,out string lcXMLRetornoWS, int lnWS)
        {
            lcErro = "";
            lcXMLErro = "";
            lcXMLRetornoWS = "";
            lcRetornoFormatado = "";

            if (lnWS < 1 || lnWS > 2)
            {
                MessageBox.Show("Defina um webservice válido, 1-Produção  2-Homologação.", "Dratetec Sistemas");
                return false;
            }

            NFSe ONFSe = new NFSe();
            if (ONFSe.ConsultaNFSe(lcNumeroNFSeInicial, lcNumeroNFSeFinal, lnTipoId, lcIdentificador, lcInscricaoMunicipal,out lcRetornoFormatado, lnWS))
            {
                lcErro = ONFSe.Erro;
                lcXMLErro = ONFSe.ErroXML;
                lcXMLRetornoWS = ONFSe.XMLRetornoWS;
            }
            else
            {
                lcErro = ONFSe.Erro;
                lcXMLErro = ONFSe.ErroXML;
            }
            return true;
        }

        /// <summary>
        /// When no valid certificate is chosen, Certificado stays empty and Mensagem explains why.
        /// On success the certificate replaces Configuracao.Certificado for later calls in the
        /// process, and its subject is returned.
        /// </summary>
        public void PegaNomeCertificado(out string Certificado, out string Mensagem)
        {
            Certificado = "";
            Mensagem = "";
            CertificadoDigital CD = new CertificadoDigital();
            if (!CD.SelecionarCertificado())
            {
                Mensagem = "Nenhum certificado válido foi selecionado para sequência da operação.";
                return;
            }
            Configuracao.Certificado = CD.oCertificado;
            Certificado = CD.sSubject;
        }
        public bool Email(string lcSMTP, string lcLogin, string lcSenha,int lnPorta, int lnSSL, string lcRemetente, string lcNomeRemetente, string lcDestinatario, string lcNomeDestinatario, string lcDestinatarioAlternativo, string lcMensagem, string lcCaminhoAnexo, string lcAssunto, out string lcMensagemErro)
        {
            bool lSSL;

            // Only 1 enables SSL; 0, 2 or any other value disables it.
            if (lnSSL == 1)
                lSSL = true;
            else
                lSSL = false;

            // Every string is trimmed before sending, so none may be null, because calling Trim on
            // null throws NullReferenceException.
            return Funcoes.Email(lcSMTP.Trim(), lcLogin.Trim(), lcSenha.Trim(),lnPorta ,lSSL, lcRemetente.Trim(), lcNomeRemetente.Trim(), lcDestinatario.Trim(), lcNomeDestinatario.Trim(), lcDestinatarioAlternativo.Trim(), lcMensagem.Trim(), lcCaminhoAnexo.Trim(), lcAssunto.Trim(),out lcMensagemErro);

        }
        public string IdentaXml(string XML)
        {
            return Funcoes.IdentaXml(XML);
        }
        public bool ValidaXml(string lcXML, out string lcerro)
        {

            // The validation message lives in shared state, so it is cleared first; otherwise a
            // message left by an earlier call would make valid XML fail.
            Configuracao.MSGValidacaoSchema = "";
            Funcoes.ValidaSchemaXML(lcXML);            
            lcerro = Configuracao.MSGValidacaoSchema;
            
            // Any non-empty message written during validation makes the XML invalid, and that same
            // message is returned in lcerro.
            if (string.IsNullOrEmpty(Configuracao.MSGValidacaoSchema))
                return true;
            else
                return false;
        }

        public void AssinaXML(string lcxml, out string lcXmlAssinado)
        {
            try
            {

                
                bool lErroNoCertificado = false;

                // Prompts only when no certificate is stored yet, for example when
                // PegaNomeCertificado has not been called; a certificate selected here is kept for
                // later signatures.
                if(Configuracao.Certificado == null)
                {
                    CertificadoDigital CD = new CertificadoDigital();
                    if (!CD.SelecionarCertificado())
                    {
                        MessageBox.Show("Nenhum certificado válido foi selecionado para sequência da operação.");
                        lErroNoCertificado=true;
                    }
                    else
                        Configuracao.Certificado = CD.oCertificado;
                }

                // If certificate selection fails, this empty string is the result.
                lcXmlAssinado = "";

                if (!lErroNoCertificado)
                {
                    AssinaturaEnvelopes assinatura = new AssinaturaEnvelopes();
                    assinatura.Assinar(lcxml, 1, Configuracao.Certificado, out lcXmlAssinado);
                }                
            }
            catch 
            {
                throw;
            }
            
        }

        public void GerarQRCode(string lcCodVerificador,string lcCNPJTomador, string lcCNPJPrestador, string lcData,string lcnumeroNFSe, string lcPathImagem)
        {

            try
            {
                var qcodewriter = new BarcodeWriter();
                // Produces a 100x100 pixel image with no margin around the code.
                qcodewriter.Options = new EncodingOptions { Width = 100, Height = 100, Margin = 0 };
                qcodewriter.Format = BarcodeFormat.QR_CODE;

                // lcnumeroNFSe must have at least 15 characters; characters 4 to 14 are parsed to
                // drop leading zeros. For example, "201500000001234" gives "00000001234", which
                // becomes "1234". Values above int.MaxValue throw OverflowException.
                string lcnotanfse = int.Parse(lcnumeroNFSe.Substring(4, 11)).ToString().Trim();

                //Identifica o tipo
                var lcTipo = "0";

                //Link QRCODE
                var lcLink = "http://nfse.pjf.mg.gov.br/Exportar/NotaPrestado?tp="+ lcTipo + "&h=" + lcCodVerificador + "&tomador=" + lcCNPJTomador.Trim() + "&prestador=" + lcCNPJPrestador.Trim() + "&data=" + lcData + "&numero=" + lcnotanfse;

                using (var imagem = qcodewriter.Write(lcLink))
                using (var result = new Bitmap(imagem))
                {
                    if(!string.IsNullOrEmpty(lcPathImagem))
                        result.Save(lcPathImagem + lcnumeroNFSe + ".png");
                    else
                        result.Save(lcnumeroNFSe + ".png");
                }
            }
            catch
            {
                throw;
            }

        }

        
        public string getVersion()
        {
            var dllVersion = Assembly.GetExecutingAssembly().GetName().Version;

            return $"{dllVersion.Major}.{dllVersion.Minor}.{dllVersion.Build}.{dllVersion.Revision}";

        }



    }    
}
