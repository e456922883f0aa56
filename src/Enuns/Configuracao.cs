/*
 * Process-wide static settings shared by the other classes: the certificate for signing and
 * requests, the accumulated schema messages and the two endpoints.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Dll_Dratetec_NFSe.Enuns
{
    public static class Configuracao
    {
        public enum OperacaoCancelamento { Erro = 1, ServicoNaoPrestado = 2, Duplicidade = 4 }

        public static X509Certificate2 Certificado;
        /// <summary>
        /// ValidaSchemaXML only appends to this, so callers clear it between validations.
        /// </summary>
        public static string MSGValidacaoSchema = "";

        // NFSE_URL, se definida, substitui os endereços.
        static string lcURL = Environment.GetEnvironmentVariable("NFSE_URL");
        public static string URLProducao = lcURL ?? "https://nfse.pjf.mg.gov.br/";
        public static string URLHomologacao = lcURL ?? "https://nfse.homologacao.pjf.mg.gov.br/";
    }
}
