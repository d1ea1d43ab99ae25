using System.Runtime.InteropServices;

namespace WKServiceExecutor
{
    /// <summary>
    /// Interfaccia COM con cui l'applicativo ospite (TESEO, TUTTOMODELLI, SIAR) chiama JalreRexClass.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface iInterface
    {
        #region Proprieta'
        bool Demo { get; set; }
        bool LicenzaScaduta { get; set; }
        string NChiave { get; set; }
        bool InScadenza { get; set; }
        int GGScadenza { get; set; }
        #endregion

        #region Metodi
        string ControlloChiave(string prodotto);
        int VerificaLicenza();
        int VerificaAttivazioneModulo(string Info, string Modulo);
        void VisualizzaInfoLicenza();
        void VisualizzaInfoCredenziali(string Applicativo, int vista);
        int Controllo_Jaldarel(string prodotto);
        int Controllo_Prot_Siar(string Applicativo, ref string Azienda);
        bool Controllo_Protezione(string Applicativo, ref string Azienda);
        int Controllo_Gallevex(string pathipsoa);
        bool AggiornaDatiDaWeb(string prodotto, int modalita);
        int AggiornareCifrato(string prodotto);
        int Controllo_protezioneExt(string Applicativo, ref string Azienda);
        int Attiva_Protezione(string Applicativo, ref string Azienda);
        int Controllo_Pragma();
        int Controllo_GraficiJaldarel(string Applicativo);
        #endregion
    }
}
