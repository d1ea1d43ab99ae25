using System;

namespace VelvoBex
{
    /// <summary>
    /// Eccezione generica lanciata in caso di errori nell'interpretazione di un contenuto ASN.1.
    /// </summary>
    public class ASN1DERException : Exception
    {
        /// <summary>
        /// Crea una eccezione con messaggio di errore specificato dal parametro message.
        /// </summary>
        /// <param name="message">
        /// Messaggio di eccezione.
        /// </param>
        public ASN1DERException(string message) : base(message)
        {
        }

        /// <summary>
        /// Crea una eccezione con messaggio di errore specificato dal parametro message 
        /// e riferimento all'eccezione annidata specificata dal parametro e.
        /// </summary>
        /// <param name="message">
        /// Messaggio di eccezione.
        /// </param>
        /// <param name="e">
        /// Eccezione.
        /// </param>
        public ASN1DERException(string message, System.Exception e) : base(message, e)
        {
        }
    }
}
