/*
 * Command-line sample that needs five arguments: it refreshes the CNIPA list, timestamps the given
 * file through a TSA, and writes the result as the file name plus ".tsd". It then prints the
 * content type and every timestamp that SignedFileInfo reads back from those bytes.
 */
using System;
using System.IO;
using VelvoBex;

namespace BrameVel
{
    /// <summary>
    /// Esempio d'uso di VelvoBex: aggiorna la lista CNIPA, marca temporalmente un file
    /// e stampa cio' che SignedFileInfo legge dal risultato.
    /// Uso: BrameVel.exe urlCNIPA urlTSA loginTSA pwdTSA file
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With fewer than five arguments it prints the usage line and exits with 1 before
            // making any network call.
            if (args.Length < 5)
            {
                Console.WriteLine("Uso: BrameVel.exe urlCNIPA urlTSA loginTSA pwdTSA file");
                return 1;
            }
            InfoConfig config = new InfoConfig();
            config.UrlCNIPA = args[0];
            config.UrlTSA = args[1];
            config.LoginTSA = args[2];
            config.PwdTSA = args[3];
            // The full path makes sure GetDirectoryName returns a real folder even for a bare name
            // such as "a.txt".
            string file = Path.GetFullPath(args[4]);

            // The CNIPA list is saved in the same folder as the file being timestamped.
            string cnipaFile = CertHelper.UpdateCNIPAFile(config.UrlCNIPA, Path.Combine(Path.GetDirectoryName(file), "certification_authorities_list.p7m"));
            Console.WriteLine("Lista CNIPA: " + cnipaFile);

            byte[] marcato = TimeStamper.StampData(file, config.UrlTSA, config.LoginTSA, config.PwdTSA);
            File.WriteAllBytes(file + ".tsd", marcato);
            Console.WriteLine("File marcato: " + file + ".tsd");

            // This parses the bytes still held in memory, so the .tsd file just written is not
            // read back.
            SignedFileInfo info = SignedFileInfo.Load(marcato);
            Console.WriteLine("Tipo: " + info.ContentType);
            foreach (TimestampInfo marca in info.Timestamps)
            {
                Console.WriteLine("Marca: seriale " + marca.SerialNumber + ", " + marca.GeneralizedTime.ToString("u") + ", TSA " + marca.SubjectName + " (" + marca.IssuerName + ")");
            }
            return 0;
        }
    }
}
