using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections.Generic;

namespace VelvoBex
{
    /// <summary>
    /// Funzioni relative alla gestione dei processi di marcatura temporale.
    /// </summary>
    public static class TimeStamper
    {
        /// <summary>
        /// Ritorna una marca temporale sul checksum di un determinato contenuto,
        /// il formato è quello del timeStampReq specificato nell'RFC 3161.
        /// </summary>
        /// <param name="content">
        /// Contenuto di cui generare il checksum da marcare.
        /// </param>
        /// <param name="serverURL">
        /// URL del Time Stamping Server.
        /// </param>
        /// <param name="userName">
        /// Username.
        /// </param>
        /// <param name="passWord">
        /// Password.
        /// </param>
        /// <returns>
        /// Timestamp token.
        /// </returns>
        internal static byte[] GetTimeStamp(byte[] content, string serverURL, string userName, string passWord)
        {
            //Throw an exception if the content is not available.
            if (content == null || content.Length == 0) throw new ArgumentException("Contenuto da marcare temporalmente vuoto o non specificato.", nameof(content));
            //Algoritmo di hash SHA-256 in formato DER.
            byte[] hashAlgorithm = CryptoConfig.EncodeOID("2.16.840.1.101.3.4.2.1");
            //Calcolo impronta.
            SHA256Managed sha256 = new SHA256Managed();
            byte[] digest = sha256.ComputeHash(content);
            //Conversione checksum da mandare alla TSA in formato DER.
            byte[] hashedMessage = new byte[digest.Length + 2];
            hashedMessage[0] = 4;                            
            // Only the low byte of the length is used, as a short-form DER length. This holds for
            // the 32-byte SHA-256 digest: 04 20 plus 32 bytes makes 34.
            hashedMessage[1] = BitConverter.GetBytes(digest.Length)[0];      
            digest.CopyTo(hashedMessage, 2);
            //Genero un numero speciale <<Nonce>> da usare nella RICHIESTA della Timestamp.
            byte[] nonce_val = BitConverter.GetBytes(DateTime.Now.ToBinary());
            //Primo byte tra 0x40 e 0x7F: il Nonce resta un INTEGER DER positivo e senza byte di riempimento.
            nonce_val[0] = (byte)((nonce_val[0] & 0x3F) | 0x40);
            //Conversione Nonce in formato DER.  
            byte[] nonce = new byte[nonce_val.Length + 2];
            nonce[0] = 2;
            // BitConverter gives 8 bytes for the long, so the nonce is 02 08 plus 8 bytes, 10 in
            // all.
            nonce[1] = BitConverter.GetBytes(nonce_val.Length)[0];
            nonce_val.CopyTo(nonce, 2);
            //Scrivo la sequenza ASN.1 della richiesta Timestamp. VERSIONE 1
            byte[] output;
            using (MemoryStream stamp_req = new MemoryStream())
            {
                //Scrivo byte iniziali ASN.1 definiti nell'RFC3161.
                stamp_req.WriteByte(48);
                // This is the TimeStampReq SEQUENCE length, written as a single short-form byte,
                // so the sum must stay below 128. The 9 counts the version INTEGER (3 bytes), the
                // messageImprint and AlgorithmIdentifier headers (2 each) and the NULL parameters
                // (2). With SHA-256 the sum is 10 + 34 + 11 + 9 = 64.
                stamp_req.WriteByte(BitConverter.GetBytes(nonce.Length + hashedMessage.Length + hashAlgorithm.Length + 9)[0]);
                stamp_req.WriteByte(2);
                stamp_req.WriteByte(1);
                stamp_req.WriteByte(1);
                stamp_req.WriteByte(48);
                // This is the messageImprint length: AlgorithmIdentifier header (2) + OID + NULL
                // (2), plus the hashedMessage. With SHA-256 it is 11 + 4 + 34 = 49.
                stamp_req.WriteByte(BitConverter.GetBytes(hashedMessage.Length + hashAlgorithm.Length + 4)[0]);
                stamp_req.WriteByte(48);
                // This is the AlgorithmIdentifier length: the OID (11 bytes for SHA-256, tag and
                // length included) plus the 2-byte NULL, giving 13.
                stamp_req.WriteByte(BitConverter.GetBytes(hashAlgorithm.Length + 2)[0]);
                stamp_req.Write(hashAlgorithm, 0, hashAlgorithm.Length);
                stamp_req.WriteByte(5);
                stamp_req.WriteByte(0);
                stamp_req.Write(hashedMessage, 0, hashedMessage.Length);
                stamp_req.Write(nonce, 0, nonce.Length);
                output = stamp_req.ToArray();
            }

            //Creo la richiesta della marca, con formato ASN.1 versione 1.   
            HttpWebRequest hwrRequest = (HttpWebRequest)WebRequest.Create(serverURL);
            // Both the proxy and the server receive the process's default credentials; the TSA
            // account itself goes in the Basic header below.
            hwrRequest.Proxy = WebRequest.DefaultWebProxy;
            hwrRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            hwrRequest.Credentials = CredentialCache.DefaultCredentials;
            hwrRequest.Method = "POST";
            hwrRequest.ContentType = "application/timestamp-query";
            hwrRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + passWord)));
            hwrRequest.ContentLength = output.Length;
            hwrRequest.GetRequestStream().Write(output, 0, output.Length);
            hwrRequest.GetRequestStream().Close();
            // Ricevo la richiesta dalla TSA.
            HttpWebResponse response = (HttpWebResponse)hwrRequest.GetResponse();
            if (response == null)
            {
                throw new Exception("Non c'è risposta alla richiesta di creazione della marca temporale.");
            }
            byte[] pkiResponse;
            using (BufferedStream bsIn = new BufferedStream(response.GetResponseStream()))
            {
                //Leggo tutta la risposta, anche se arriva a pezzi o senza lunghezza (ContentLength -1).
                using (MemoryStream letti = new MemoryStream())
                {
                    bsIn.CopyTo(letti);
                    pkiResponse = letti.ToArray();
                }
                // When the server sends no length, ContentLength is -1 and this check never fires;
                // it only catches a body shorter than the declared length.
                if (pkiResponse.Length < response.ContentLength)
                {
                    throw new Exception("Errore nella ricezione della marca temporale.");
                }
                try
                {
                    //Verifico la marca temporale ricevuta.
                    int statusInfoPosition = ASN1DERHelper.SequenceFirstTagPosition(pkiResponse, 0);
                    // TimeStampRes
                    int PKIStatusInfoFirstTagPosition = ASN1DERHelper.SequenceFirstTagPosition(pkiResponse, statusInfoPosition);
                    // The response's first element is PKIStatusInfo, and its first element is the
                    // PKIStatus INTEGER. The +2 skips the tag and a one-byte length and reads only
                    // the first value byte. Values 0 to 5 follow the RFC 3161 PKIStatus list.
                    switch (pkiResponse[PKIStatusInfoFirstTagPosition + 2])
                    {
                        case 0: // granted
                        case 1: // grantedWithMods
                            // timeStampToken
                            int timeStampTokenPosition = ASN1DERHelper.NextTagPosition(pkiResponse, statusInfoPosition);
                            //Estrazione marca temporale.
                            byte[] timestamp = new byte[ASN1DERHelper.TagLength(pkiResponse, timeStampTokenPosition)];
                            Array.Copy(pkiResponse, timeStampTokenPosition, timestamp,0, timestamp.Length);
                            //Verifica marca temporale.
                            SignedCms timestampCms = new SignedCms();
                            timestampCms.Decode(timestamp);
                            // With true, only the signature is checked; the signer certificate is
                            // not validated in this method.
                            timestampCms.CheckSignature(true);
                            if (timestampCms.SignerInfos.Count > 1)
                                throw new CryptographicException("Il TimeStampToken non può contenere altra firma oltre a quella della TSA.");
                            byte[] tstInfo = timestampCms.ContentInfo.Content;
                            int messageImprintPosition;
                            try
                            {
                                // TSTInfo starts with version, then policy, then messageImprint;
                                // two NextTagPosition steps from version land on messageImprint.
                                messageImprintPosition = ASN1DERHelper.NextTagPosition(tstInfo, ASN1DERHelper.NextTagPosition(tstInfo, ASN1DERHelper.SequenceFirstTagPosition(tstInfo, 0)));
                            }
                            catch (Exception e)
                            {
                                throw new Exception("TSTInfo mal formato.", e);
                            }
                            int hashAlgorithmLocation;
                            try
                            {
                                // This goes into messageImprint, then into its
                                // AlgorithmIdentifier, to reach the OID.
                                hashAlgorithmLocation = ASN1DERHelper.SequenceFirstTagPosition(tstInfo, ASN1DERHelper.SequenceFirstTagPosition(tstInfo, messageImprintPosition));
                            }
                            catch (Exception e)
                            {
                                throw new Exception("TSTInfo mal formato.", e);
                            }
                            if (tstInfo[hashAlgorithmLocation] != 6)
                                throw new Exception("TSTInfo mal formato, non trovato il tag hashAlgorithm.");
                            // hashAlgorithm still holds its 06 tag and length, so a different OID
                            // of a different length fails here too.
                            for (int i = 0; i < hashAlgorithm.Length; i++)
                            {
                                if (tstInfo[hashAlgorithmLocation + i] != hashAlgorithm[i])
                                    throw new Exception("TSTInfo indica un hashAlgorithm differente da quello richiesto.");
                            }
                            int hashedMessageLocation = ASN1DERHelper.NextTagPosition(tstInfo, ASN1DERHelper.SequenceFirstTagPosition(tstInfo, messageImprintPosition));
                            if (tstInfo[hashedMessageLocation] != 4)
                                throw new Exception("TSTInfo mal formato, non trovato il tag hashedMessage.");
                            // hashedMessage includes the 04 20 header, so the length of the
                            // returned digest is checked as well as its bytes.
                            for (int i = 0; i < hashedMessage.Length; i++)
                            {
                                if (tstInfo[hashedMessageLocation + i] != hashedMessage[i])
                                    throw new Exception("TSTInfo indica un hashedMessage differente da quello inviato.");
                            }
                            // After messageImprint come serialNumber and genTime. The search
                            // starts at the field after genTime and skips the optional accuracy
                            // SEQUENCE and ordering BOOLEAN until it reaches an INTEGER.
                            int nonceLocation = ASN1DERHelper.NextTagPosition(tstInfo, ASN1DERHelper.NextTagPosition(tstInfo, ASN1DERHelper.NextTagPosition(tstInfo, messageImprintPosition)));
                            while (nonceLocation != -1 && tstInfo[nonceLocation] != 2)
                                nonceLocation = ASN1DERHelper.NextTagPosition(tstInfo, nonceLocation);
                            if (nonceLocation == -1)
                                throw new Exception("TSTInfo mal formato, Nonce incluso nella richiesta ma non nella risposta.");
                            for (int i = 0; i < nonce.Length; i++)
                            {
                                if (tstInfo[nonceLocation + i] != nonce[i])
                                    throw new Exception("TSTInfo indica un Nonce differente da quello inviato.");
                            }
                            return timestamp;
                        case 2:
                            throw new Exception("Il valore PKIStatus è \"rejection\"");
                        case 3:
                            throw new Exception("Il valore PKIStatus è \"waiting\"");
                        case 4:
                            throw new Exception("Il valore PKIStatus è \"revocationWarning\"");
                        case 5:
                            throw new Exception("Il valore PKIStatus è \"revocationNotification\"");
                        default:
                            throw new Exception("Il valore PKIStatus non è previsto.");
                    }
                }
                catch (Exception e)
                {
                    // Every failure from here on, including PKIStatus values other than granted
                    // and out-of-range indexes, reaches callers as VerificationFailedException.
                    // HTTP error statuses raise WebException from GetResponse, outside this
                    // wrapping.
                    throw new VerificationFailedException("Risposta del server della marca temporale negativa o mal formata.", e);
                }
            }
        }

        /// <summary>
        /// Verifica una marca temporale per il file specificato come parametro.
        /// </summary>
        /// <param name="content">
        /// Contenuto.
        /// </param>
        /// <param name="timeStampToken">
        /// Timestamp token.
        /// </param>
        /// <param name="clrMode">
        /// Tipo di verifica dei certificati.
        /// </param>
        /// <param name="verificationTime">
        /// Data e ora di verifica del certificato.
        /// </param>
        /// <param name="cnipaFilePath">
        /// Path completo del file certification_authorities_list.pem della CNIPA.
        /// </param>
        internal static void VerifyTimeStamp(byte[] content, byte[] timeStampToken, CertHelper.CLRVerification clrMode, DateTime verificationTime, string cnipaFilePath)
        {
            SignedCms cms = new SignedCms();
            cms.Decode(timeStampToken);
            // This checks the signature only; the chain and revocation of the TSA certificate are
            // checked by VerifyCertificate below.
            cms.CheckSignature(true);

            if (cms.SignerInfos.Count > 1)
                throw new CryptographicException("La marca temporale non può contenere altra firma oltre a quella della TSA.");

            // Information about TimeStampToken is included in TST Info.
            byte[] tstInfo = cms.ContentInfo.Content;

            int i;
            int j;
            // k is messageImprint (version, policy, messageImprint). i is the OID inside its
            // AlgorithmIdentifier, and j is the hashedMessage that follows it.
            int k = ASN1DERHelper.NextTagPosition(tstInfo, ASN1DERHelper.NextTagPosition(tstInfo, ASN1DERHelper.SequenceFirstTagPosition(tstInfo, 0)));
            i = ASN1DERHelper.SequenceFirstTagPosition(tstInfo, ASN1DERHelper.SequenceFirstTagPosition(tstInfo, k));
            j = ASN1DERHelper.NextTagPosition(tstInfo, ASN1DERHelper.SequenceFirstTagPosition(tstInfo, k));
            // Only a SHA-256 imprint is accepted, matching what GetTimeStamp requests.
            if (!ASN1DERHelper.IsOID("2.16.840.1.101.3.4.2.1", tstInfo, i)) throw new CryptographicException("Tag hashAlgorithm mancante od errato.");
            if (tstInfo[j] != 4) throw new CryptographicException("Non trovato il tag hashedMessage.");
            // Verifica che il TSA abbia utilizzato l'impronta digitale del contenuto.
            if (!ASN1DERHelper.Equals(ASN1DERHelper.TagValue(tstInfo, j), new SHA256Managed().ComputeHash(content))) throw new CryptographicException("La marca temporale non è applicabile alla firma indicata.");

            // Controllo che il TSA soddisfi i vincoli previsti.
            CertHelper.IsTimestampCertificate(cms.SignerInfos[0].Certificate);
            // Verifica certificato attualmente in vigore nel momento della marcatura.
            CertHelper.VerifyCertificate(cms.SignerInfos[0].Certificate, clrMode == CertHelper.CLRVerification.OnLine ? X509RevocationMode.Online : X509RevocationMode.NoCheck, verificationTime, cnipaFilePath);
        }

        /// <summary>
        /// Memorizzazione di una marca temporale per il file specificato come parametro.
        /// </summary>
        /// <param name="content">
        /// Contenuto firmabile.
        /// </param>
        /// <param name="serverURL">
        /// URL del Time Stamping Server.
        /// </param>
        /// <param name="userName">
        /// Username.
        /// </param>
        /// <param name="passWord">
        /// Password.
        /// </param>
        /// <returns>
        /// TimeStampData come specificato nell'RFC 5544.
        /// </returns>
        public static byte[] StampData(byte[] content, string serverURL, string userName, string passWord)
        {
            bool isTimestampedData;
            try
            {
                // Input already shaped as TimeStampedData is refused before any request goes to
                // the TSA. A parse failure reported as ASN1DERException means the content is not
                // DER, and it is stamped as plain data.
                isTimestampedData = ASN1DERHelper.IsOID("1.2.840.113549.1.9.16.1.31", content, ASN1DERHelper.SequenceFirstTagPosition(content, 0));
            }
            catch (ASN1DERException)
            {
                isTimestampedData = false;
            }
            if (isTimestampedData) throw new NotImplementedException("Non è implementata la doppia marcatura temporale di un file.");

            byte[] timestampDataOID = CryptoConfig.EncodeOID("1.2.840.113549.1.9.16.1.31");
            byte[] lcontent = ASN1DERHelper.DerValueLength(content.Length);
            byte[] timestamp = GetTimeStamp(content, serverURL, userName, passWord);
            byte[] ltimestamp = ASN1DERHelper.DerValueLength(timestamp.Length);
            // Lengths are computed from the inside out, because each header's size depends on the
            // encoded length of everything inside it. The 1 is the tag of the SEQUENCE that wraps
            // the token.
            byte[] ltstEvidence = ASN1DERHelper.DerValueLength(1 + ltimestamp.Length + timestamp.Length);
            // The 6 counts the version INTEGER (3 bytes) plus the tags of the content OCTET
            // STRING, the [0] evidence and the inner SEQUENCE.
            byte[] ldatagroup = ASN1DERHelper.DerValueLength(6 + lcontent.Length + content.Length + ltstEvidence.Length + ltimestamp.Length + timestamp.Length);
            // The 7 adds the TimeStampedData SEQUENCE tag to the 6 counted above.
            byte[] ltag160 = ASN1DERHelper.DerValueLength(7 + ldatagroup.Length + lcontent.Length + content.Length + ltstEvidence.Length + ltimestamp.Length + timestamp.Length);
            // The 8 adds the [0] tag; the OID length already includes its own tag and length.
            byte[] lsequence = ASN1DERHelper.DerValueLength(8 + ltag160.Length + timestampDataOID.Length + ldatagroup.Length + lcontent.Length + content.Length + ltstEvidence.Length + ltimestamp.Length + timestamp.Length);
            byte[] output;
            using (MemoryStream timestampData = new MemoryStream())
            {
                timestampData.WriteByte(48);
                timestampData.Write(lsequence, 0, lsequence.Length);
                timestampData.Write(timestampDataOID, 0, timestampDataOID.Length);
                // The layout is: ContentInfo { OID, [0] { SEQUENCE { version 1, OCTET STRING
                // content, [0] { SEQUENCE { token } } } } }. ExtractTimeStamp and Verify read the
                // token through the same two levels.
                timestampData.WriteByte(160);
                timestampData.Write(ltag160, 0, ltag160.Length);
                timestampData.WriteByte(48);
                timestampData.Write(ldatagroup, 0, ldatagroup.Length);
                timestampData.WriteByte(2);
                timestampData.WriteByte(1);
                timestampData.WriteByte(1);
                timestampData.WriteByte(4);
                timestampData.Write(lcontent, 0, lcontent.Length);
                timestampData.Write(content, 0, content.Length);
                timestampData.WriteByte(160);
                timestampData.Write(ltstEvidence, 0, ltstEvidence.Length);
                timestampData.WriteByte(48);
                timestampData.Write(ltimestamp, 0, ltimestamp.Length);
                timestampData.Write(timestamp, 0, timestamp.Length);
                output = timestampData.ToArray();
            }
            return output;
        }

        /// <summary>
        /// Memorizzazione di una marca temporale per il file specificato come parametro.
        /// </summary>
        /// <param name="filePath">
        /// Path completo del file di cui marcare il contenuto.
        /// </param>
        /// <param name="serverURL">
        /// URL del Time Stamping Server.
        /// </param>
        /// <param name="userName">
        /// Username.
        /// </param>
        /// <param name="passWord">
        /// Password.
        /// </param>
        /// <returns>
        /// TimeStampData come specificato nell'RFC 5544.
        /// </returns>
        public static byte[] StampData(string filePath, string serverURL, string userName, string passWord)
        {
            return StampData(File.ReadAllBytes(filePath), serverURL, userName, passWord);
        }

        /// <summary>
        /// Ritorna il contenuto di un oggetto TimeStampData.
        /// </summary>
        /// <param name="content">
        /// TimeStampData con i dati sulla marca temporale.
        /// </param>
        /// <returns>
        /// Contenuto.
        /// </returns>
        public static byte[] ExtractContent(byte[] content)
        {
            try
            {
                if (!ASN1DERHelper.IsOID("1.2.840.113549.1.9.16.1.31", content, ASN1DERHelper.SequenceFirstTagPosition(content, 0))) throw new ArgumentException("Il contenuto non è di tipo TimeStampData.", nameof(content));
                int contentInfoPosition = ASN1DERHelper.NextTagPosition(content, ASN1DERHelper.SequenceFirstTagPosition(content, 0));
                if(contentInfoPosition == -1) throw new CryptographicException("Attributo content del contentInfo è mancante.");
                // This lands on the field after the TimeStampedData version; the optional
                // IA5String and SEQUENCE fields are skipped below.
                int contentPosition = ASN1DERHelper.NextTagPosition(content, ASN1DERHelper.SequenceFirstTagPosition(content, ASN1DERHelper.ContextSpecificFirstTagPosition(content, contentInfoPosition, 0)));
                // Caso di stream ASN1 che contiene la marca temporale come ASN1 all'inizio.
                if (content[contentPosition] == 22) contentPosition = ASN1DERHelper.NextTagPosition(content, contentPosition);
                // Caso di content struttura ASN1 da omettere.
                if (content[contentPosition] == 48) contentPosition = ASN1DERHelper.NextTagPosition(content, contentPosition);
                // Content stored outside the structure is not supported; only an embedded OCTET
                // STRING is returned.
                if (content[contentPosition] != 4) throw new CryptographicException("Attributo content del TimeStampedData non presente.");
                return ASN1DERHelper.TagValue(content, contentPosition);
            }
            catch (Exception e)
            {
                // Every failure, including the ArgumentException for a non-TimeStampData input,
                // reaches callers as a plain Exception.
                throw new Exception("Estrazione contenuto fallita.", e);
            }
        }

        /// <summary>
        /// Ritorna il contenuto del file specificato dal parametro filePath.
        /// </summary>
        /// <param name="filePath">
        /// Path completo del file contenente i dati da verificare.
        /// </param>
        /// <returns>
        /// Contenuto.
        /// </returns>
        public static byte[] ExtractContent(string filePath)
        {
            return ExtractContent(File.ReadAllBytes(filePath));
        }

        /// <summary>
        /// Estrae la marca temporale number di un contenuto TimeStampData.
        /// </summary>
        /// <param name="content">
        /// TimeStampData.
        /// </param>
        /// <param name="number">
        /// Ordinale della marca temporale.
        /// </param>
        /// <returns>
        /// TimeStampToken come definito nell'RFC 3161.
        /// </returns>
        public static byte[] ExtractTimeStamp(byte[] content, int number = 1)
        {
            // number is 1-based; 1 is the first token in the evidence.
            if (number < 1) throw new ArgumentException("Parametro non valido.", nameof(number));
            try
            {
                if (!ASN1DERHelper.IsOID("1.2.840.113549.1.9.16.1.31", content, ASN1DERHelper.SequenceFirstTagPosition(content, 0))) throw new Exception("Il contenuto non è di tipo TimeStampData.");
                int contentInfoPosition = ASN1DERHelper.NextTagPosition(content, ASN1DERHelper.SequenceFirstTagPosition(content, 0));
                if (contentInfoPosition == -1) throw new Exception("Attributo content del contentInfo è mancante.");
                int tstEvidencePosition = ASN1DERHelper.NextTagPosition(content, ASN1DERHelper.SequenceFirstTagPosition(content, ASN1DERHelper.ContextSpecificFirstTagPosition(content, contentInfoPosition, 0)));
                // Caso di stream ASN1 che contiene la marca temporale come ASN1 all'inizio.
                if (content[tstEvidencePosition] == 22) tstEvidencePosition = ASN1DERHelper.NextTagPosition(content, tstEvidencePosition);
                // Caso di content struttura ASN1 da omettere.
                if (content[tstEvidencePosition] == 48) tstEvidencePosition = ASN1DERHelper.NextTagPosition(content, tstEvidencePosition);
                // Caso di content da omettere.
                if (content[tstEvidencePosition] == 4) tstEvidencePosition = ASN1DERHelper.NextTagPosition(content, tstEvidencePosition);
                // This enters the [0] evidence, landing on its first SEQUENCE, which holds a
                // token.
                tstEvidencePosition = ASN1DERHelper.ContextSpecificFirstTagPosition(content, tstEvidencePosition, 0);
                if (tstEvidencePosition == -1) throw new Exception("Attributo tstEvidence non presente.");
                int i = 1;
                while (i < number)
                {
                    tstEvidencePosition = ASN1DERHelper.NextTagPosition(content, tstEvidencePosition);
                    // Each further token must be a sibling SEQUENCE; a missing one is reported as
                    // a bad ordinal.
                    if (tstEvidencePosition == -1 || content[tstEvidencePosition] != 48) throw new ArgumentException("Marca non presente in posizione " + i + ".", nameof(number));
                    i++;
                }
                // Eliminazione del primo wrap del timeStampToken nel caso che il determinato contenuto fornisca tale informazione.
                tstEvidencePosition = ASN1DERHelper.SequenceFirstTagPosition(content, tstEvidencePosition);
                byte[] timestamp = new byte[ASN1DERHelper.TagLength(content, tstEvidencePosition)];
                Array.Copy(content, tstEvidencePosition, timestamp, 0, timestamp.Length);
                return timestamp;
            }
            catch (ArgumentException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new Exception("Estrazione della marca temporale n." + number + " fallita.", e);
            }
        }

        /// <summary>
        /// Estrae la marca temporale number di un contenuto TimeStampData.
        /// </summary>
        /// <param name="filePath">
        /// Path completo del file che contiene il TimeStampData.
        /// </param>
        /// <param name="number">
        /// Ordinale della marca temporale.
        /// </param>
        /// <returns>
        /// TimeStampToken come definito nell'RFC 3161.
        /// </returns>
        public static byte[] ExtractTimeStamp(string filePath, int number = 1)
        {
            return ExtractTimeStamp(File.ReadAllBytes(filePath), number);
        }

        /// <summary>
        /// Restituisce l'impronta del contenuto di un oggetto TimeStampData.
        /// </summary>
        /// <param name="content">
        /// TimeStampData.
        /// </param>
        /// <returns>
        /// Impronta.
        /// </returns>
        public static byte[] ContentDigest(byte[] content)
        {
            // The digest covers only the embedded content, never any metaData bytes.
            byte[] data = ExtractContent(content);
            SHA256Managed sha256 = new SHA256Managed();
            return sha256.ComputeHash(data);
        }

        /// <summary>
        /// Restituisce l'impronta del contenuto di un oggetto TimeStampData.
        /// </summary>
        /// <param name="filePath">
        /// Path completo del file che contiene il TimeStampData.
        /// </param>
        /// <returns>
        /// Impronta.
        /// </returns>
        public static byte[] ContentDigest(string filePath)
        {
            return ContentDigest(File.ReadAllBytes(filePath));
        }

        /// <summary>
        /// Verifica un contenuto TimeStampData e la sua marca temporale.
        /// </summary>
        /// <param name="content">
        /// Contenuto.
        /// </param>
        /// <param name="clrMode">
        /// Tipo di verifica dei certificati.
        /// </param>
        /// <param name="verificationTime">
        /// Data e ora di verifica del certificato.
        /// </param>
        /// <param name="cnipaFilePath">
        /// Path completo del file certification_authorities_list.pem della CNIPA.
        /// </param>
        public static void Verify(byte[] content, CertHelper.CLRVerification clrMode, DateTime verificationTime, string cnipaFilePath)
        {
            try
            {
                if (!ASN1DERHelper.IsOID("1.2.840.113549.1.9.16.1.31", content, ASN1DERHelper.SequenceFirstTagPosition(content, 0))) throw new CryptographicException("Il contenuto non è di tipo TimeStampData.");
                int contentInfoPosition = ASN1DERHelper.NextTagPosition(content, ASN1DERHelper.SequenceFirstTagPosition(content, 0));
                if (contentInfoPosition == -1) throw new CryptographicException("Attributo content del contentInfo è mancante.");
                int contentContentPosition = ASN1DERHelper.SequenceFirstTagPosition(content, ASN1DERHelper.ContextSpecificFirstTagPosition(content, contentInfoPosition, 0));
                byte[] dataVersion = ASN1DERHelper.TagValue(content, contentContentPosition);
                byte[] goodDataVersion = new byte[1] { 1 };
                // Only a version INTEGER whose value is the single byte 1 is accepted.
                if (!ASN1DERHelper.Equals(dataVersion, goodDataVersion)) throw new CryptographicException("Versione del TimeStamData non supportata.");
                int metaDataPosition = ASN1DERHelper.NextTagPosition(content, contentContentPosition);
                // Caso di stream ASN1 che contiene una istanza di MetaData.
                if (content[metaDataPosition] == 22) metaDataPosition = ASN1DERHelper.NextTagPosition(content, metaDataPosition);
                // Caso di content struttura ASN1 da omettere.
                List<byte> contentContent = new List<byte>();
                if (content[metaDataPosition] == 48)
                {
                    // When metaData begins with a BOOLEAN whose value byte is non-zero, its value
                    // bytes (without tag and length) come before the content in the data checked
                    // against the token's imprint. The +2 assumes a one-byte length.
                    if (content[ASN1DERHelper.SequenceFirstTagPosition(content, metaDataPosition)] == 1 && content[ASN1DERHelper.SequenceFirstTagPosition(content, metaDataPosition) + 2] != 0x00) 
                        contentContent.AddRange(ASN1DERHelper.TagValue(content, metaDataPosition));

                    metaDataPosition = ASN1DERHelper.NextTagPosition(content, metaDataPosition);
                }
                if (content[metaDataPosition] == 4)
                {
                    contentContent.AddRange(ASN1DERHelper.TagValue(content, metaDataPosition));
                    metaDataPosition = ASN1DERHelper.NextTagPosition(content, metaDataPosition);
                }
                else throw new NotImplementedException("TimeStampData con attributo content non valorizzato non supportata.");
                // This enters the [0] evidence. Each SEQUENCE in it wraps one token, as StampData
                // writes it.
                metaDataPosition = ASN1DERHelper.ContextSpecificFirstTagPosition(content, metaDataPosition, 0);
                int i = 0;
                for (bool end = false; !end;)
                {
                    // The loop ends at the first element that is not a SEQUENCE, or at -1. At
                    // least one token is required, and a second one makes the whole verification
                    // fail.
                    if (metaDataPosition != -1 && content[metaDataPosition] == 48)
                    {
                        i++;
                        try
                        {
                            if (i == 1)
                            {
                                byte[] timestampToken = new byte[ASN1DERHelper.TagLength(content, ASN1DERHelper.SequenceFirstTagPosition(content, metaDataPosition))];
                                Array.Copy(content, ASN1DERHelper.SequenceFirstTagPosition(content, metaDataPosition), timestampToken, 0, timestampToken.Length);
                                VerifyTimeStamp(contentContent.ToArray(), timestampToken, clrMode, verificationTime, cnipaFilePath);
                            }
                            else throw new NotImplementedException("Non sono supportati file con più di una marca temporale.");
                        }
                        catch (Exception e)
                        {
                            throw new CryptographicException("Fallita verifica della marca temporale N." + i + ".", e);
                        }
                        metaDataPosition = ASN1DERHelper.NextTagPosition(content, metaDataPosition);
                    }
                    else if (i > 0) end = true;
                    else throw new CryptographicException("Nessun attributo TimeStampAndCRL presente.");
                }

            }
            catch (Exception e)
            {
                // Every failure, including unsupported layouts, reaches callers as
                // VerificationFailedException.
                throw new VerificationFailedException("Verifica del file marcato temporalmente fallita.", e);
            }
        }

        /// <summary>
        /// Verifica un contenuto TimeStampData e la sua marca temporale.
        /// </summary>
        /// <param name="filePath">
        /// Path completo del file che contiene il TimeStampData.
        /// </param>
        /// <param name="clrMode">
        /// Tipo di verifica dei certificati.
        /// </param>
        /// <param name="verificationTime">
        /// Data e ora di verifica del certificato.
        /// </param>
        /// <param name="cnipaFilePath">
        /// Path completo del file certification_authorities_list.pem della CNIPA.
        /// </param>
        public static void Verify(string filePath, CertHelper.CLRVerification clrMode, DateTime verificationTime, string cnipaFilePath)
        {
            Verify(File.ReadAllBytes(filePath), clrMode, verificationTime, cnipaFilePath);
        }

        /// <summary>
        /// Ritorna il numero di marche temporali rimaste nel carnet di marche acquistato.
        /// </summary>
        /// <param name="userName">
        /// Username.
        /// </param>
        /// <param name="passWord">
        /// Password.
        /// </param>
        /// <param name="serviceURL">
        /// URL del servizio contatore delle marche.
        /// </param>
        /// <returns></returns>
        public static string InfocertTimeStampCounter(string userName, string passWord, string serviceURL = "https://marte.infocert.it/cdie/DtsService")
        {
            WebClient webClient = new WebClient();
            webClient.Proxy = WebRequest.DefaultWebProxy;
            webClient.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webClient.Credentials = CredentialCache.DefaultCredentials;
            webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            // Null credentials are sent as empty form values, and both are percent-encoded for the
            // form body.
            string pdata = "fTIPO=CONTA-MARCA&fUSER=" + Uri.EscapeDataString(userName ?? string.Empty) + "&fPSW=" + Uri.EscapeDataString(passWord ?? string.Empty);
            string result = webClient.UploadString(serviceURL, pdata);
            Match descr = Regex.Match(result, @"DESCR = (.+)", RegexOptions.IgnoreCase);
            // The call succeeds only when the reply contains MSGNO = 100 and a DESCR line. The
            // rest of that line is returned as text, not parsed as a number.
            if (Regex.IsMatch(result, @"MSGNO = 100", RegexOptions.IgnoreCase) && descr.Success)
            {
                return descr.Groups[1].ToString();
            }
            else
            {
                // The full server reply goes into the message to aid diagnosis.
                throw new Exception("Risposta del server inattesa: " + result);
            }
        }
    }
}
