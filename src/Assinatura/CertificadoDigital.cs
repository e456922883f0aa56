/*
 * Shows a small WinForms dialog listing the subjects of the current user's personal certificates
 * that are valid now. It stores the chosen certificate and its subject in public fields.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Dll_Dratetec_NFSe.Assinatura
{
    public class CertificadoDigital
    {
        public X509Certificate2 oCertificado;
        public string sSubject;

        // Janela própria: X509Certificate2UI não existe no Mono.
        public bool SelecionarCertificado()
        {
            X509Store oStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            oStore.Open(OpenFlags.ReadOnly);
            // Passing validOnly false filters by date alone, without checking the chain.
            X509Certificate2Collection oValidos = oStore.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
            oStore.Close();

            ListBox oLista = new ListBox { Dock = DockStyle.Fill };
            foreach (X509Certificate2 oItem in oValidos)
                oLista.Items.Add(oItem.Subject);
            Button oOK = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Form oJanela = new Form { Text = "Certificados digitais", AcceptButton = oOK };
            oJanela.Controls.Add(oLista);
            oJanela.Controls.Add(oOK);

            // Closing the window, or pressing OK with nothing selected, returns false and leaves
            // both fields as they were.
            if (oJanela.ShowDialog() != DialogResult.OK || oLista.SelectedIndex < 0)
                return false;
            // The list index maps straight onto oValidos because the items were added in
            // collection order.
            oCertificado = oValidos[oLista.SelectedIndex];
            sSubject = oCertificado.Subject;
            return true;
        }
    }
}
