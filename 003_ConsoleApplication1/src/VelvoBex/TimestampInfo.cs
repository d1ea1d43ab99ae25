using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using System.Text;

namespace VelvoBex
{
    /// <summary>
    /// Informazioni sulle marche temporali.
    /// </summary>
    public class TimestampInfo
    {
        /// <summary>
        /// Crea un oggetto con le informazioni sulla marca temporale.
        /// </summary>
        /// <param name="data">
        /// Contenuto della marca temporale.
        /// </param>
        internal TimestampInfo (byte[] data)
        {
            // Expects a DER-encoded CMS SignedData timestamp token; Decode throws
            // CryptographicException on anything else. Only the first signer is read, and its
            // certificate must be embedded in the token for the lines below to work.
            SignedCms cms = new SignedCms();
            cms.Decode(data);
            DigestAlgorithm = cms.SignerInfos[0].DigestAlgorithm.FriendlyName;
            SubjectName = cms.SignerInfos[0].Certificate.SubjectName.Name;
            IssuerName = cms.SignerInfos[0].Certificate.IssuerName.Name;
            NotBefore = cms.SignerInfos[0].Certificate.NotBefore;
            NotAfter = cms.SignerInfos[0].Certificate.NotAfter;
            byte[] tstInfo = cms.ContentInfo.Content;
            // Walks the TSTInfo sequence: three steps past its first element skip version, policy
            // and message imprint to land on the serial number, so this depends on that field
            // order.
            int tagPosition = ASN1DERHelper.NextTagPosition(tstInfo, ASN1DERHelper.NextTagPosition(tstInfo, ASN1DERHelper.NextTagPosition(tstInfo, ASN1DERHelper.SequenceFirstTagPosition(tstInfo, 0))));
            // Each byte becomes a hex pair joined by hyphens, e.g. bytes 0x01, 0xA2 give "01-A2";
            // an empty value gives an empty string.
            SerialNumber = BitConverter.ToString(ASN1DERHelper.TagValue(tstInfo, tagPosition));
            tagPosition = ASN1DERHelper.NextTagPosition(tstInfo, tagPosition);
            // Accepts whole seconds or up to seven fractional digits, always followed by a literal
            // Z. Anything else throws FormatException. The result has Kind Utc.
            GeneralizedTime = DateTime.ParseExact(Encoding.ASCII.GetString(ASN1DERHelper.TagValue(tstInfo, tagPosition)), new[] { @"yyyyMMddHHmmss\Z", @"yyyyMMddHHmmss.FFFFFFF\Z" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Algoritmo di hash utilizzato per la firma.
        /// </summary>
        public readonly string DigestAlgorithm;

        /// <summary>
        /// Soggetto del certificato di firma.
        /// </summary>
        public readonly string SubjectName;

        /// <summary>
        /// Autorità certificante.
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
        /// Numero seriale della marca.
        /// </summary>
        public readonly string SerialNumber;

        /// <summary>
        /// Data e orario indicati nella marca temporale.
        /// </summary>
        public readonly DateTime GeneralizedTime;
    }
}
