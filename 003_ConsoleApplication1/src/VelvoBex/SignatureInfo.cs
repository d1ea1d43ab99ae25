using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.Xml;

namespace VelvoBex
{
    /// <summary>
    /// Informazioni sulle firme.
    /// </summary>
    public class SignatureInfo
    {
        /// <summary>
        /// Crea un oggetto con le informazioni sulla firma.
        /// </summary>
        /// <param name="signer">
        /// Firma.
        /// </param>
        internal SignatureInfo(SignerInfo signer)
        {
            CertificateThumbprint = signer.Certificate.Thumbprint;
            DigestAlgorithm = signer.DigestAlgorithm.FriendlyName;
            SubjectName = signer.Certificate.SubjectName.Name;
            IssuerName = signer.Certificate.IssuerName.Name;
            NotBefore = signer.Certificate.NotBefore;
            NotAfter = signer.Certificate.NotAfter;
            foreach (CryptographicAttributeObject attribute in signer.SignedAttributes)
            {
                // Only the first value of each signed attribute is checked, and only an exact
                // Pkcs9SigningTime type matches. With no match, SigningTime stays
                // default(DateTime), which is DateTime.MinValue.
                if (attribute.Values[0].GetType().Equals(typeof(Pkcs9SigningTime))) SigningTime = ((Pkcs9SigningTime)attribute.Values[0]).SigningTime;
            }
            foreach (CryptographicAttributeObject attribute in signer.UnsignedAttributes)
            {
                // This OID is the CMS signature time-stamp token attribute. Only its first value's
                // raw bytes are parsed. If several attributes match, the last one wins; with none,
                // TimeStamp stays null.
                if (attribute.Oid.Value.Equals("1.2.840.113549.1.9.16.2.14")) TimeStamp = new TimestampInfo(attribute.Values[0].RawData);
            }
        }

        /// <summary>
        /// Impronta del certificato di firma.
        /// </summary>
        public readonly string CertificateThumbprint;

        /// <summary>
        /// Algoritmo di hash utilizzato per la firma.
        /// </summary>
        public readonly string DigestAlgorithm;

        /// <summary>
        /// Nome del soggetto del certificato di firma.
        /// </summary>
        public readonly string SubjectName;

        /// <summary>
        /// Nome dell'autorità certificante.
        /// </summary>
        public readonly string IssuerName;

        /// <summary>
        /// Inizio di validità del certificato.
        /// </summary>
        public readonly DateTime NotBefore;

        /// <summary>
        /// Fine di validità del certificato.
        /// </summary>
        public readonly DateTime NotAfter;

        /// <summary>
        /// Data e orario della firma.
        /// </summary>
        public readonly DateTime SigningTime;

        /// <summary>
        /// Eventuale marca temporale presente nella firma.
        /// </summary>
        public readonly TimestampInfo TimeStamp;
    }
}
