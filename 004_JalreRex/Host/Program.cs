using System;
using JalreRex;
using WKServiceExecutor;

namespace JalreRexHost
{
    /// <summary>
    /// Esempio della parte dell'applicativo ospite: crea JalreRexClass tramite iInterface, esegue
    /// Controllo_protezioneExt per il prodotto indicato e stampa il risultato.
    /// Uso: JalreRexHost.exe PRODOTTO (TESEO, TUTTOMODELLI, SIAR); [prodotto].ini si cerca in $WINDIR.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Uso: JalreRexHost.exe PRODOTTO");
                return 1;
            }
            iInterface protezione = new JalreRexClass();
            string azienda = string.Empty;
            int risultato = protezione.Controllo_protezioneExt(args[0], ref azienda);
            Console.WriteLine("Risultato: " + risultato);
            Console.WriteLine("Azienda: " + azienda);
            Console.WriteLine("Demo: " + protezione.Demo);
            Console.WriteLine("NChiave: " + protezione.NChiave);
            Console.WriteLine("GGScadenza: " + protezione.GGScadenza);
            return 0;
        }
    }
}
