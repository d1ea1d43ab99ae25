using System;

namespace VelvoBex
{
    /// <summary>
    /// Eccezione lanciata quando la verifica del certificato di firma o della data di firma fallisce.
    /// </summary>
    public class VerificationFailedException : Exception
    {
        /// <summary>
        /// Crea una eccezione con messaggio di errore specificato dal parametro message.
        /// </summary>
        /// <param name="message">
        /// Messaggio di eccezione.
        /// </param>
        public VerificationFailedException(string message) : base(message)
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
        public VerificationFailedException(string message, Exception e) : base (message, e)
        {
        }
    }
}
