/*
 * Exercises the time-stamping and signed-file inspection API against a local helper process that
 * serves a time-stamp endpoint, a stamp counter and a CA list page over HTTP. One fixture instance
 * starts that process and is shared by every test in the class, so accounts and counters persist
 * between tests. The tests check stamping and extraction, the wrong-credential and
 * exhausted-counter paths, verification of intact and altered files, download and installation of
 * the CA list, and content-type detection on files produced with openssl.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using VelvoBex;
using Xunit;

namespace Security.Tests
{
    /// <summary>Il sostituto di TSA, contatore InfoCert e pagina CNIPA (stubs/velvobex/servizi.py), uno per classe di test.</summary>
    public sealed class ServiziVelvoBex : IDisposable
    {
        private readonly System.Diagnostics.Process processo;
        public readonly string Base;

        /// <summary>
        /// Starts the helper with two accounts. The counter test expects the account contato to
        /// start at "1", so the third field of each account is its initial stamp count.
        /// </summary>
        public ServiziVelvoBex()
        {
            int porta;
            processo = Aiuti.AvviaSostituto("velvobex/servizi.py", "--account utente:segreta:100 --account contato:pw:1", out porta);
            // The port comes back through the out parameter of AvviaSostituto, so the fixture
            // needs no fixed port.
            Base = "http://127.0.0.1:" + porta;
        }

        public string Tsa { get { return Base + "/cdie/HttpService"; } }

        /// <summary>
        /// xUnit disposes a class fixture once, after the last test of the class, so the helper
        /// stays up for all of them.
        /// </summary>
        public void Dispose()
        {
            processo.Kill();
        }
    }

    /// <summary>
    /// Every StampData call outside the counter test uses utente, so contato's single stamp is
    /// consumed only where the counter test expects it.
    /// </summary>
    public class VelvoBexTest : IClassFixture<ServiziVelvoBex>
    {
        private readonly ServiziVelvoBex servizi;
        private static readonly byte[] Contenuto = Encoding.UTF8.GetBytes("Contenuto da marcare temporalmente.");

        public VelvoBexTest(ServiziVelvoBex servizi)
        {
            this.servizi = servizi;
        }

        /// <summary>
        /// Walks to the innermost InnerException and returns the argument itself when there is
        /// none, so assertions hit the root message whatever the wrapping depth.
        /// </summary>
        private static Exception Causa(Exception e)
        {
            while (e.InnerException != null) e = e.InnerException;
            return e;
        }

        [Fact]
        public void StampData_RestituisceTimeStampedDataConContenutoEMarca()
        {
            string file = Path.Combine(Aiuti.CartellaTemp(), "documento.txt");
            File.WriteAllBytes(file, Contenuto);

            byte[] marcato = TimeStamper.StampData(file, servizi.Tsa, "utente", "segreta");

            Assert.Equal(Contenuto, TimeStamper.ExtractContent(marcato));
            // The digest stored in the stamped data must equal SHA-256 of the original bytes.
            Assert.Equal(new SHA256Managed().ComputeHash(Contenuto), TimeStamper.ContentDigest(marcato));
            SignedCms token = new SignedCms();
            // Stamp indexes start at 1: index 1 is the only stamp, and index 2 throws.
            token.Decode(TimeStamper.ExtractTimeStamp(marcato, 1));
            Assert.Equal("CN=Sostituto TSA InfoCert, O=Sostituto InfoCert, C=IT", token.SignerInfos[0].Certificate.Subject);
            // Una sola marca: la seconda non c'e', e il ciclo di SignedFileInfo si ferma li'.
            Assert.Throws<ArgumentException>(() => TimeStamper.ExtractTimeStamp(marcato, 2));
            SignedFileInfo info = SignedFileInfo.Load(marcato);
            Assert.Equal(SignedFileInfo.ContentTypes.TimestampedData, info.ContentType);
            TimestampInfo marca = Assert.Single(info.Timestamps);
            // IssuerName is the issuer of the signing certificate, not the subject checked above.
            Assert.Equal("CN=Sostituto CA accreditata, O=Sostituto CA, C=IT", marca.IssuerName);
            Assert.InRange(marca.GeneralizedTime, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
            Assert.Equal(DateTimeKind.Utc, marca.GeneralizedTime.Kind);
            Assert.Empty(info.Signatures);

            // Risposta della TSA in due pezzi, con e senza lunghezza (chunked), e orario con le frazioni di secondo.
            foreach (string opzioni in new[] { "?invio=pezzi", "?invio=chunked&frazioni" })
            {
                // The query string goes to the helper together with the TSA path and selects how
                // the response is framed; each variant must still yield exactly one stamp with a
                // current time.
                marca = Assert.Single(SignedFileInfo.Load(TimeStamper.StampData(Contenuto, servizi.Tsa + opzioni, "utente", "segreta")).Timestamps);
                Assert.InRange(marca.GeneralizedTime, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
            }
        }

        [Fact]
        public void StampData_RifiutaDoppiaMarcaECredenzialiErrate()
        {
            byte[] marcato = TimeStamper.StampData(Contenuto, servizi.Tsa, "utente", "segreta");
            // Feeding already stamped output back in is refused with NotImplementedException
            // rather than adding a second stamp.
            Assert.Throws<NotImplementedException>(() => TimeStamper.StampData(marcato, servizi.Tsa, "utente", "segreta"));

            // A wrong password surfaces as a WebException whose response carries status 401.
            WebException e = Assert.Throws<WebException>(() => TimeStamper.StampData(Contenuto, servizi.Tsa, "utente", "sbagliata"));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)e.Response).StatusCode);
        }

        [Fact]
        public void InfocertTimeStampCounter_ScendeAOgniMarcaEAZeroLaTsaRifiuta()
        {
            string contatore = servizi.Base + "/cdie/DtsService";
            // The counter is returned as a string and drops by one per stamp: "1", then "0" after
            // one StampData.
            Assert.Equal("1", TimeStamper.InfocertTimeStampCounter("contato", "pw", contatore));
            TimeStamper.StampData(Contenuto, servizi.Tsa, "contato", "pw");
            Assert.Equal("0", TimeStamper.InfocertTimeStampCounter("contato", "pw", contatore));

            // At zero the stamp request is rejected, and the rejection arrives wrapped as the
            // inner exception of a VerificationFailedException.
            VerificationFailedException e = Assert.Throws<VerificationFailedException>(() => TimeStamper.StampData(Contenuto, servizi.Tsa, "contato", "pw"));
            Assert.Contains("rejection", e.InnerException.Message);
            // A wrong password on the counter is reported as a plain Exception, not a
            // WebException.
            Exception errato = Assert.Throws<Exception>(() => TimeStamper.InfocertTimeStampCounter("contato", "altra", contatore));
            Assert.StartsWith("Risposta del server inattesa", errato.Message);
        }

        [Fact]
        public void Verify_SuperaImprontaEFallisceSulCertificatoTsa_ContenutoAlteratoFallisceSullImpronta()
        {
            string cartella = Aiuti.CartellaTemp();
            string buono = Path.Combine(cartella, "buono.tsd");
            byte[] marcato = TimeStamper.StampData(Contenuto, servizi.Tsa, "utente", "segreta");
            File.WriteAllBytes(buono, marcato);

            // Su Mono certificatePolicies arriva in esadecimale: IsTimestampCertificate fallisce, dopo l'impronta.
            VerificationFailedException e = Assert.Throws<VerificationFailedException>(() => TimeStamper.Verify(buono, CertHelper.CLRVerification.OffLine, DateTime.Now, null));
            Assert.Contains("certificatePolicies", Causa(e).Message);

            // Flips the lowest bit of the first content byte, e.g. 'C' 0x43 becomes 0x42 'B'. If
            // the content were not found, index -1 would throw and fail the test here.
            int posizione = IndiceDi(marcato, Contenuto);
            marcato[posizione] ^= 0x01;
            string alterato = Path.Combine(cartella, "alterato.tsd");
            File.WriteAllBytes(alterato, marcato);
            // The altered file fails on the digest check, with a different root message than the
            // intact file.
            e = Assert.Throws<VerificationFailedException>(() => TimeStamper.Verify(alterato, CertHelper.CLRVerification.OffLine, DateTime.Now, null));
            Assert.Equal("La marca temporale non è applicabile alla firma indicata.", Causa(e).Message);
        }

        /// <summary>
        /// Naive search returning the first matching offset or -1; an empty pattern matches at 0.
        /// </summary>
        private static int IndiceDi(byte[] dati, byte[] cercato)
        {
            for (int i = 0; i + cercato.Length <= dati.Length; i++)
            {
                if (dati.Skip(i).Take(cercato.Length).SequenceEqual(cercato)) return i;
            }
            return -1;
        }

        [Fact]
        public void UpdateCNIPA_ScaricaVerificaEInstallaLeCa_ListaFirmataDaAltriRifiutata()
        {
            string cartella = Aiuti.CartellaTemp();
            // The file is saved in the target folder under lista.p7m, not the requested name, and
            // its actual path is returned; it is the only file in the folder.
            string lista = CertHelper.UpdateCNIPAFile(servizi.Base + "/cnipa/lista.html", Path.Combine(cartella, "certification_authorities_list.p7m"));
            Assert.Equal(new[] { Path.Combine(cartella, "lista.p7m") }, Directory.GetFiles(cartella));
            // La stessa lista: nessun nuovo scarico (che cancellerebbe il file appena scaricato).
            Assert.Equal(lista, CertHelper.UpdateCNIPAFile(servizi.Base + "/cnipa/lista.html", lista));
            Assert.True(File.Exists(lista));
            // Link relativo, e lista assente con lo stesso nome del file scaricato: il file scaricato resta.
            Assert.True(File.Exists(CertHelper.UpdateCNIPAFile(servizi.Base + "/cnipa/relativa.html", Path.Combine(Aiuti.CartellaTemp(), "lista.p7m"))));
            // Installs the list's CAs into the current user's Root store.
            CertHelper.UpdateCNIPACertificates(lista);

            // Removes what was installed, leaving the user's store as it was, and closes the store
            // in finally even when an assertion fails.
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                X509Certificate2Collection trovati = store.Certificates.Find(X509FindType.FindBySubjectName, "Sostituto CA accreditata", false);
                Assert.NotEmpty(trovati);
                store.RemoveRange(trovati);
            }
            finally
            {
                store.Close();
            }

            // A list signed with an unexpected certificate fails, and the reason is the inner
            // exception's message.
            Exception e = Assert.Throws<Exception>(() => CertHelper.UpdateCNIPAFile(servizi.Base + "/cnipa/altra.html", Path.Combine(cartella, "altra.p7m")));
            Assert.Equal("Firma effettuata con un certificato non previsto.", e.InnerException.Message);
        }

        [Fact]
        public void SignedFileInfo_RiconosceSignedDataUnknownENotCMS()
        {
            string cartella = Aiuti.CartellaTemp();
            string documento = Path.Combine(cartella, "documento.txt");
            File.WriteAllBytes(documento, Contenuto);
            // Requires openssl on the PATH; it creates a self-signed key and certificate in the
            // temp folder.
            Aiuti.Esegui("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout firma.key -out firma.crt -days 30 -subj /C=IT/O=Prova/CN=Firmatario", cartella);
            // -nodetach embeds the content in the DER signed data, so the file holds both document
            // and signature.
            Aiuti.Esegui("openssl", "cms -sign -binary -nodetach -in documento.txt -outform DER -signer firma.crt -inkey firma.key -out documento.p7m", cartella);
            // A DER copy of the certificate is needed to load it into X509Certificate2 and read
            // its thumbprint.
            Aiuti.Esegui("openssl", "x509 -in firma.crt -outform DER -out firma.der", cartella);
            string impronta = new X509Certificate2(Path.Combine(cartella, "firma.der")).Thumbprint;

            SignedFileInfo firmato = SignedFileInfo.Load(Path.Combine(cartella, "documento.p7m"));
            Assert.Equal(SignedFileInfo.ContentTypes.SignedData, firmato.ContentType);
            SignatureInfo firma = Assert.Single(firmato.Signatures);
            Assert.Equal("CN=Firmatario, O=Prova, C=IT", firma.SubjectName);
            Assert.InRange(firma.SigningTime, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
            Assert.Null(firma.TimeStamp);
            Assert.True(firmato.IsAlreadySignedBy(impronta));
            // Forty zeros have the length of a SHA-1 thumbprint in hex but match no signer.
            Assert.False(firmato.IsAlreadySignedBy(new string('0', 40)));

            // A DER certificate is reported as Unknown, while the plain text document is reported
            // as NotCMS.
            Assert.Equal(SignedFileInfo.ContentTypes.Unknown, SignedFileInfo.Load(Path.Combine(cartella, "firma.der")).ContentType);
            Assert.Equal(SignedFileInfo.ContentTypes.NotCMS, SignedFileInfo.Load(documento).ContentType);
        }
    }
}
