using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;


namespace VelvoBex
{
    /// <summary>
    /// Informazioni su un contenuto firmato.
    /// </summary>
    public class SignedFileInfo
    {
        /// <summary>
        /// Costruttore privato.
        /// </summary>
        private SignedFileInfo()
        {
        }

       /// <summary>
        /// Crea un oggetto con informazioni sul tipo di firma specificato e le firme relative.
        /// </summary>
        /// <param name="content">
        /// Contenuto firmato.
        /// </param>
        private SignedFileInfo (byte[] content)
        {
            try
            {
                // Caso di signedData.
                if (ASN1DERHelper.IsOID("1.2.840.113549.1.7.2", content, ASN1DERHelper.SequenceFirstTagPosition(content, 0)))
                {
                    ContentType = ContentTypes.SignedData;
                    SignedCms cms = new SignedCms();
                    cms.Decode(content);
                    // The array is sized from SignerInfos.Count and filled in enumeration order,
                    // so indexes match the SignerInfos order.
                    Signatures = new SignatureInfo[cms.SignerInfos.Count];
                    int i = 0;
                    foreach (SignerInfo signer in cms.SignerInfos)
                    {
                        Signatures[i] = new SignatureInfo(signer);
                        i++;
                    }
                }
                // Caso di timeStampedData.
                else if (ASN1DERHelper.IsOID("1.2.840.113549.1.9.16.1.31", content, ASN1DERHelper.SequenceFirstTagPosition(content, 0)))
                {
                    ContentType = ContentTypes.TimestampedData;
                    List<TimestampInfo> timestamps = new List<TimestampInfo>();
                    bool end = false;
                    // Timestamps are requested by 1-based index until TimeStamper.ExtractTimeStamp
                    // throws ArgumentException, which is the only way out of the loop. Any other
                    // exception propagates out of the constructor. For example, if two timestamps
                    // are present, indexes 1 and 2 succeed, index 3 throws, and Timestamps holds 2
                    // entries.
                    while (!end)
                    {
                        try
                        {
                            timestamps.Add(new TimestampInfo(TimeStamper.ExtractTimeStamp(content, timestamps.Count + 1)));
                        }
                        catch (ArgumentException)
                        {
                            end = true;
                        }
                    }
                    Timestamps = timestamps.ToArray();
                    byte[] sourceContent = TimeStamper.ExtractContent(content);
                    bool isSignedContent;
                    // If the extracted content does not parse as DER, it is treated as unsigned,
                    // so Signatures keeps its empty initial array.
                    try
                    {
                        isSignedContent = ASN1DERHelper.IsOID("1.2.840.113549.1.7.2", sourceContent, ASN1DERHelper.SequenceFirstTagPosition(sourceContent, 0));
                    }
                    catch (ASN1DERException)
                    {
                        isSignedContent = false;
                    }
                    if (isSignedContent)
                    {
                        SignedCms cms = new SignedCms();
                        cms.Decode(sourceContent);
                        Signatures = new SignatureInfo[cms.SignerInfos.Count];
                        int i = 0;
                        foreach (SignerInfo signer in cms.SignerInfos)
                        {
                            Signatures[i] = new SignatureInfo(signer);
                            i++;
                        }
                    }

                }
                else
                {
                    ContentType = ContentTypes.Unknown;
                }
            }
            catch (ASN1DERException)
            {
                // Any ASN1DERException thrown by the outer checks marks the content as NotCMS.
                // Signatures and Timestamps are then left empty.
                ContentType = ContentTypes.NotCMS;
            }
        }

        /// <summary>
        /// Caricamento informazioni sul contenuto firmato a partire dal contenuto del sorgente.
        /// </summary>
        /// <param name="content">
        /// Contenuto firmato.
        /// </param>
        /// <returns>
        /// Oggetto con informazioni sulla firma.
        /// </returns>
        public static SignedFileInfo Load(byte[] content)
        {
            return new SignedFileInfo(content);
        }

        /// <summary>
        /// Caricamento informazioni sul contenuto firmato a partire dal contenuto del file specificato dal parametro <paramref name="filePath"/>.
        /// </summary>
        /// <param name="filePath">
        /// Path completo del file che contiene il contenuto firmato.
        /// </param>
        /// <returns>
        /// Oggetto con informazioni sulla firma.
        /// </returns>
        public static SignedFileInfo Load(string filePath)
        {
            // The whole file is read into memory, and I/O exceptions propagate to the caller.
            return new SignedFileInfo(File.ReadAllBytes(filePath));
        }

        /// <summary>
        /// Indica se il contenuto firmato contiene già almeno una firma con il certificato di firma specificato.
        /// </summary>
        /// <param name="certificateThumbprint">
        /// Impronta del certificato.
        /// </param>
        /// <returns>
        /// true se il contenuto firmato contiene già almeno una firma con il certificato di firma specificato
        /// </returns>
        public bool IsAlreadySignedBy(string certificateThumbprint)
        {
            // Signatures is never null, because it starts as an empty array. For Unknown, NotCMS
            // or unsigned timestamped content this loop therefore returns false.
            foreach (SignatureInfo signature in Signatures)
            {
                // string.Equals is ordinal and case-sensitive, so the thumbprint must match the
                // text and letter case of SignatureInfo.CertificateThumbprint exactly.
                if (signature.CertificateThumbprint.Equals(certificateThumbprint)) return true;
            }
            return false;
        }

        /// <summary>
        /// Possibili tipi di contenuto.
        /// </summary>
        public enum ContentTypes { SignedData, TimestampedData, Unknown, NotCMS}

        /// <summary>
        /// Tipo di firma.
        /// </summary>
        public readonly ContentTypes ContentType;

        /// <summary>
        /// Informazioni sulle firme.
        /// </summary>
        public readonly SignatureInfo[] Signatures = new SignatureInfo[0];

        /// <summary>
        /// Informazioni sulle marche temporali.
        /// </summary>
        public readonly TimestampInfo[] Timestamps = new TimestampInfo[0];
    }
}
