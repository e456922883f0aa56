/*
 * Runs the whole flow once through Principal and prints each result to the console, in the shape
 * the test pattern expects. The steps are: pick a certificate, sign the sample RPS, validate it,
 * issue the NFS-e, query it back, write its QR code and cancel it.
 */
using System;
using Dll_Dratetec_NFSe;

// A ordem usual do host, em homologação.
public class Exemplo
{
    public static void Main()
    {
        Principal oPrincipal = new Principal();
        string lcCertificado, lcRps, lcErro, lcNumero, lcVerificador, lcDataHora, lcXML, lcConsulta;
        oPrincipal.PegaNomeCertificado(out lcCertificado, out lcErro);
        // Swapping the sample's number 1 for the current tick count gives each run a new RPS
        // number, since sending the same signed RPS twice is answered with error messages.
        oPrincipal.AssinaXML(System.IO.File.ReadAllText("exemplo/rps.xml").Replace("<Numero>1<", "<Numero>" + DateTime.Now.Ticks + "<"), out lcRps);
        Console.WriteLine(lcCertificado + lcErro + "\nXML válido: " + oPrincipal.ValidaXml(lcRps, out lcErro) + lcErro);
        oPrincipal.GeraNFSe(lcRps, out lcNumero, out lcVerificador, out lcDataHora, out lcErro, out lcXML, out lcXML, 2);
        Console.WriteLine("NFS-e: " + lcNumero + " Verificador: " + lcVerificador + lcErro);
        // Passing lcNumero as both start and end narrows the range query to the one note just
        // issued.
        oPrincipal.ConsultaNFSe(lcNumero, lcNumero, 2, "11222333000181", "", out lcConsulta, out lcErro, out lcXML, out lcXML, 2);
        oPrincipal.GerarQRCode(lcVerificador, "", "11222333000181", lcDataHora, lcNumero, "");
        oPrincipal.CancelaNFSe(lcNumero, 2, "11222333000181", "", "3136702", 1, out lcDataHora, out lcErro, out lcXML, out lcXML, 2);
        Console.WriteLine(lcConsulta + lcErro + "QR Code: " + lcNumero + ".png\nCancelada em: " + lcDataHora + lcErro);
    }
}
