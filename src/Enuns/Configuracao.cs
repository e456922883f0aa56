using System;
using System.Security.Cryptography.X509Certificates;

namespace Dll_Dratetec_NFSe.Enuns
{
    public static class Configuracao
    {
        // Códigos de cancelamento da ABRASF.
        public enum OperacaoCancelamento
        {
            Erro = 1,
            ServicoNaoPrestado = 2,
            Duplicidade = 4
        }

        public static X509Certificate2 Certificado;
        public static string MSGValidacaoCertificado = "";

        // NFSE_URL, quando definida, substitui o endereço (o stand-in de stubs/ nesta máquina).
        public static string URLProducao = Environment.GetEnvironmentVariable("NFSE_URL") ?? "https://nfse.pjf.mg.gov.br/";
        public static string URLHomologacao = Environment.GetEnvironmentVariable("NFSE_URL") ?? "https://nfse.homologacao.pjf.mg.gov.br/";
    }
}
