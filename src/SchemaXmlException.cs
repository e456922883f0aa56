/*
 * Declares a serializable exception for XML schema errors with the four usual exception
 * constructors; the protected one rebuilds an instance from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Dll_Dratetec_NFSe
{
    [Serializable]
    internal class SchemaXmlException : Exception
    {
        public SchemaXmlException()
        {
        }

        public SchemaXmlException(string message) : base(message)
        {
        }

        public SchemaXmlException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected SchemaXmlException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
