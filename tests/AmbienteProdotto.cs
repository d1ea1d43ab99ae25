using System;
using System.IO;

namespace Security.Tests
{
    /// <summary>
    /// Una macchina di prova per JalreRex: la cartella di Windows ($WINDIR, dove si cercano i file .ini)
    /// con [prodotto].ini, il prodotto corrente di JalreRexClass e la cartella licenza del prodotto
    /// (i test girano con MONO_IOMAP=all: i percorsi del codice con "\\" sono cartelle vere).
    /// </summary>
    internal sealed class AmbienteProdotto
    {
        public readonly string Windows;
        public readonly string Cartella;
        public readonly string Prodotto;

        public static string Oggi
        {
            get { return DateTime.Now.ToString("yyyyMMdd"); }
        }

        public AmbienteProdotto(string prodotto, string dataCredenziali = null)
        {
            string radice = Aiuti.CartellaTemp();
            Prodotto = prodotto;
            Windows = Path.Combine(radice, "windows");
            Directory.CreateDirectory(Windows);
            Environment.SetEnvironmentVariable("WINDIR", Windows);
            // Il prodotto corrente, come lo lasciano le chiamate precedenti dell'ospite.
            JalreRex.JalreRexClass.captionApplicativo = prodotto;
            if (prodotto == "TUTTOMODELLI")
            {
                Ini("[Parametri]\nPathModelli=" + radice + "/modelli\n");
                Cartella = Path.Combine(radice, "modelli", "P");
            }
            else
            {
                Cartella = radice + "/" + prodotto.ToLower();
                Ini("[Pathnames]\nHomeDir=" + Cartella + "\n");
            }
            Directory.CreateDirectory(Cartella);
            if (dataCredenziali != null)
                File.WriteAllText(Path.Combine(Cartella, "Credenziali.txt"), dataCredenziali + "\n\n\n\n\n\n");
        }

        /// <summary>Scrive [prodotto].ini nella cartella di Windows.</summary>
        public void Ini(string contenuto, string nome = null)
        {
            File.WriteAllText(Path.Combine(Windows, nome ?? Prodotto + ".ini"), contenuto);
        }

        /// <summary>Il file licenza nella cartella del prodotto.</summary>
        public string Licenza
        {
            get { return Path.Combine(Cartella, "wkibusark.dat"); }
        }

        /// <summary>endpointws.xml nella cartella del prodotto, con gli indirizzi del sostituto CosmoNET.</summary>
        public void EndPoint(int porta)
        {
            string url = "http://127.0.0.1:" + porta + "/cosmonet/";
            File.WriteAllText(Path.Combine(Cartella, "endpointws.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><urlws><wkinfocifrato>" + url +
                "cosmonet.asmx</wkinfocifrato><wkinfocifratosoftware>" + url + "cosmonet_v2.asmx</wkinfocifratosoftware></urlws>");
        }
    }
}
